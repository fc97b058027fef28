// Stand-in for Valve.VR.InteractionSystem.TeleportPoint (SteamVR's Interaction System): a teleport marker at
// one point; it moves the player there (or asks for a scene switch) and is active while the player is away.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class TeleportPoint : TeleportMarkerBase
    {
        public enum TeleportPointType
        {
            MoveToLocation,
            SwitchToNewScene,
        }

        public TeleportPointType teleportType = TeleportPointType.MoveToLocation;
        public string title;
        public string switchToScene;

        private bool m_highlighted;
        private float m_tintAlpha = 1.0f;

        protected virtual void Start() => UpdateVisuals();

        /// <summary>Keeps the marker's visuals in step with its state each frame.</summary>
        protected virtual void Update() => UpdateVisuals();

        public override bool ShouldActivate(Vector3 playerPosition) => Vector3.Distance(transform.position, playerPosition) > 1.0f;

        public override bool ShouldMovePlayer() => teleportType == TeleportPointType.MoveToLocation;

        public override void Highlight(bool highlight) => m_highlighted = highlight && !locked;

        /// <summary>The marker shows only while active; with no renderer art here, that is its whole look.</summary>
        public override void UpdateVisuals()
        {
            foreach (Renderer r in GetComponentsInChildren<Renderer>())
                r.enabled = markerActive && m_tintAlpha > 0.0f;
        }

        public override void SetAlpha(float tintAlpha, float alphaPercent) => m_tintAlpha = tintAlpha * alphaPercent;
    }
}
