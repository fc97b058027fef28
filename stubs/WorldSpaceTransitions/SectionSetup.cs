// Stand-in for WorldSpaceTransitions.SectionSetup (cross-section asset, not here): names the model
// whose materials take the section.
using UnityEngine;

namespace WorldSpaceTransitions
{
    public class SectionSetup : MonoBehaviour
    {
        public GameObject model;
    }
}
