/*
 * Keeps this holder registered with the movements manager only while the player is in desktop
 * mode, and links the fallback camera and a navigation-mode button to the user configuration.
 * Start subscribes to the player's VR/desktop switch events and applies the current mode once. It
 * then syncs the button and the selected mode from the configuration manager, whose NavigationMode
 * receives every mode change made here. OnDestroy undoes each subscription and the registration.
 */
using Script.General.Managers;
using Script.IHM;
using UnityEngine;


namespace Script.UserMovement
{
    /// <summary>
    /// This class is responsible of registering itself in the move manager and manage the 
    /// fallback desktop camera
    /// </summary>
    public class DesktopNavigationHolder: NavigationHolder {

        [SerializeField] private VSFallBackCameraController m_vsFallBackCameraController;
        
        [SerializeField] private CustomButtonBoolean m_navModeButton;
        public VSFallBackCameraController VSFallBackCameraController => m_vsFallBackCameraController;

        /// <summary>
        /// Accepts only horizontal, vertical or free modes; any other value becomes
        /// HorizontalNavigation.
        /// </summary>
        public override MoveManager.MovementMode SelectedNavMode
        {
            get => m_selectedMode;
            set
            {
                if (value is MoveManager.MovementMode.HorizontalNavigation or MoveManager.MovementMode.Free
                    or MoveManager.MovementMode.VerticalNavigation) 
                    m_selectedMode = value;
                else
                    m_selectedMode = MoveManager.MovementMode.HorizontalNavigation;
            } 
        }

        protected override void Start() {
            // Set before the switch handlers run, since they act through this field and do nothing
            // while it is null.
            m_movementsManager = GlobalManager.Instance.MovementsManager;
            VSPlayer.OnAfterSwitchingToDesktop += OnSwitchToDesktop;
            VSPlayer.OnAfterSwitchingToVr += OnSwitchToVr;
            
            if (VSPlayer.Instance.IsVRMode()) {
                OnSwitchToVr();
            } else {
                OnSwitchToDesktop();
            }

            // Falls back to the player's controller when none is assigned in the inspector,
            // because the next step dereferences it.
            if (!m_vsFallBackCameraController) {
                m_vsFallBackCameraController = VSPlayer.Instance.GetFallBackController();
            }

            m_vsFallBackCameraController.IsMovementControlledByMoveManager = true;

            // Called once directly so the button matches the configuration at start; later changes
            // arrive through the event.
            UpdateUserConfiguration(GlobalManager.Instance.ConfigManager);
            SelectedNavMode = GlobalManager.Instance.ConfigManager.NavigationMode;
            GlobalManager.Instance.ConfigManager.OnUserConfigurationUpdated += UpdateUserConfiguration;
        }
        
        private void OnSwitchToVr() {
            m_movementsManager?.RemoveHolder(this);
        }

        private void OnSwitchToDesktop() {
            m_movementsManager?.RegisterHolder(this);
        }
        
        /// <summary>
        /// The int is cast without a range check, and the value goes to the configuration rather
        /// than to SelectedNavMode.
        /// </summary>
        public void ChangeNavigationMode(int enumIntRef) {
            GlobalManager.Instance.ConfigManager.NavigationMode = (MoveManager.MovementMode)enumIntRef;
        }

        public void ChangeBetweenHorizontalAndFreeNavMode() {
            
            // VerticalNavigation, or any mode other than Free and HorizontalNavigation, keeps this
            // default and switches to horizontal.
            var newMod=MoveManager.MovementMode.HorizontalNavigation;
            switch (GlobalManager.Instance.ConfigManager.NavigationMode) {
                //free mode ---> horizontal
                case MoveManager.MovementMode.Free:
                    newMod=MoveManager.MovementMode.HorizontalNavigation;
                    break;
                //horizontal ---> free
                case MoveManager.MovementMode.HorizontalNavigation:
                    newMod = MoveManager.MovementMode.Free;
                    break;
            }
            
            GlobalManager.Instance.ConfigManager.NavigationMode = newMod;
        }

        protected void OnDestroy() {
            GlobalManager.Instance.ConfigManager.OnUserConfigurationUpdated -= UpdateUserConfiguration;
            VSPlayer.OnAfterSwitchingToDesktop -= OnSwitchToDesktop;
            VSPlayer.OnAfterSwitchingToVr -= OnSwitchToVr;
            // Removal also happens here because a holder destroyed in desktop mode is still
            // registered.
            m_movementsManager?.RemoveHolder(this);
        }

        private void UpdateUserConfiguration(ConfigurationManager configurationManager) {
            // The button is on for every mode except Free.
            if (!m_navModeButton) return;
            switch (configurationManager.NavigationMode) {
                case MoveManager.MovementMode.Free:
                    m_navModeButton.SetState(false);
                    break;
                default:
                    m_navModeButton.SetState(true);
                    break;
            }
        }
    }
}
