// Stand-in for Valve.VR.InteractionSystem.TeleportMarkerBase (SteamVR's Interaction System): a place the
// player can teleport to; a locked marker can be pointed at but not used.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public abstract class TeleportMarkerBase : MonoBehaviour
    {
        public bool locked;
        public bool markerActive = true;

        public virtual bool showReticle => true;

        public void SetLocked(bool locked) => this.locked = locked;

        public abstract bool ShouldActivate(Vector3 playerPosition);
        public abstract bool ShouldMovePlayer();
        public abstract void Highlight(bool highlight);
        public abstract void UpdateVisuals();
        public abstract void SetAlpha(float tintAlpha, float alphaPercent);
    }
}
