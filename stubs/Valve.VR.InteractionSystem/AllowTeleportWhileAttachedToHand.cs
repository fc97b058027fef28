// Stand-in for Valve.VR.InteractionSystem.AllowTeleportWhileAttachedToHand (SteamVR's Interaction System):
// marks a held object that lets the player teleport while holding it.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class AllowTeleportWhileAttachedToHand : MonoBehaviour
    {
        public bool teleportAllowed = true;
        public bool overrideHoverLock = true;
    }
}
