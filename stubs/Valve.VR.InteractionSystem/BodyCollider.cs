// Stand-in for Valve.VR.InteractionSystem.BodyCollider (SteamVR's Interaction System, with the member of the
// patched copy the code calls): a capsule that follows the tracked head (or another tracked transform).
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    [RequireComponent(typeof(CapsuleCollider))]
    public class BodyCollider : MonoBehaviour
    {
        public Transform head;
        public Transform TrackedTransform;

        private void FixedUpdate()
        {
            Transform tracked = TrackedTransform != null ? TrackedTransform : head;
            if (tracked == null) return;
            transform.position = new Vector3(tracked.position.x, transform.position.y, tracked.position.z);
        }
    }
}
