// Stand-in for Valve.VR.InteractionSystem.LinearMapping (SteamVR's Interaction System): a value from 0 to 1 that drives set and other objects read.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class LinearMapping : MonoBehaviour
    {
        public float value;
    }
}
