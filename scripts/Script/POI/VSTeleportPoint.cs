/*
 * Wraps the SteamVR teleport point so that its per-frame update runs only in VR mode, re-reading
 * the player mode after each switch to VR or desktop.
 */
using Script.Interaction.SelectionSystem;
using Valve.VR.InteractionSystem;

namespace Script.POI
{
    /// <summary>
    /// 
    /// This is a Teleporting point where user can teleport the player.
    /// 
    /// </summary>

    public class VSTeleportPoint : TeleportPoint
    {
        private bool m_useTeleportPoint = true;

        protected override void Start()
        {
            base.Start();
            VSPlayer.OnAfterSwitchingToVr += ChangeUseTeleportPointBasedOnPlayerMode;
            VSPlayer.OnAfterSwitchingToDesktop += ChangeUseTeleportPointBasedOnPlayerMode;
            // Called once here because the events fire only on later switches; without it the flag
            // would stay true until the first switch.
            ChangeUseTeleportPointBasedOnPlayerMode();
        }

        private void ChangeUseTeleportPointBasedOnPlayerMode()
        {
            m_useTeleportPoint = VSPlayer.Instance.IsVRMode();
        }

        protected override void Update()
        {
            if (!m_useTeleportPoint) return;
            base.Update();
        }

        /// <summary>
        /// Unsubscribes from the static player events so that they stop calling into this destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            VSPlayer.OnAfterSwitchingToVr -= ChangeUseTeleportPointBasedOnPlayerMode;
            VSPlayer.OnAfterSwitchingToDesktop -= ChangeUseTeleportPointBasedOnPlayerMode;
        }
    }
}
