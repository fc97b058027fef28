// Stand-in for Valve.VR.InteractionSystem.SnapTurn (SteamVR's Interaction System, with the member of the
// patched copy the code calls): turns the player's rig about the vertical axis through the head.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class SnapTurn : MonoBehaviour
    {
        public float snapAngle = 90.0f;
        public SteamVR_Action_Boolean snapLeftAction;
        public SteamVR_Action_Boolean snapRightAction;
        public bool canUseLeftHand = true;
        public bool canUseRightHand = true;

        /// <summary>Patched copy: turns the tracking origin by the given angle (degrees) about the vertical axis through the head.</summary>
        public void RotateUpdateTrackingOriginTransformY(float angle, Transform trackingOrigin)
        {
            Player player = Player.instance;
            Vector3 pivot = player != null && player.hmdTransform != null ? player.hmdTransform.position : trackingOrigin.position;
            trackingOrigin.RotateAround(pivot, Vector3.up, angle);
        }
    }
}
