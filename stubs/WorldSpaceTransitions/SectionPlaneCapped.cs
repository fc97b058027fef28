// Stand-in for WorldSpaceTransitions.SectionPlaneCapped (cross-section asset, not here): the capped
// section plane through the object to be sectioned. The cut and its cap are drawn by shaders, which
// are not here, so Resize has nothing to fit.
using UnityEngine;

namespace WorldSpaceTransitions
{
    public class SectionPlaneCapped : MonoBehaviour
    {
        public GameObject toBeSectioned;

        public void Resize() { }
    }
}
