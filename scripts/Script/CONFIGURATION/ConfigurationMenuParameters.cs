/*
 * Sets up the parameters tab of the configuration menu and keeps its sliders and height field
 * matched to the user configuration. Awake gathers the managers and checks the required UI
 * references, stopping early if any is missing. It then defers VR-dependent setup until the player
 * has started and mirrors the configuration now and on every later update. OnDestroy detaches
 * handlers from the player, the user, display and movement managers, and the configuration
 * manager.
 */
using Script.IHM;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Script.CONFIGURATION
{
    using General.Managers;

    public class ConfigurationMenuParameters : ConfigurationMenu
    {
        [SerializeField] private float m_angle = 0.2f;
        

        public override void Awake()
        {
            this.m_userManager = GlobalManager.Instance.UserManager;
            this.m_moveManager = GlobalManager.Instance.MovementsManager;

            // The menu generator is fetched from this object only when no reference was assigned.
            if (this.m_menuWithTabsGenerator is null)
            {
                this.m_menuWithTabsGenerator = GetComponent<MenuWithTabsGenerator>();
            }

            this.m_navigationModeOptions = new NavigationModeOptions();
            this.m_navigationModeOptions.UpdateOptions();


            // Unity's bool conversion treats destroyed objects as missing too. Returning here
            // skips the dropdowns, the player-start setup and the configuration subscription.
            if (!this.m_xPosInputField || !this.m_yPosInputField || !this.m_zPosInputField ||
                !this.m_speedValue || !this.m_speedSlider || !this.m_toleranceSlider ||
                !this.m_toleranceText || !this.m_vibrationSlider || !this.m_vibrationValueText)
            {
                Debug.LogError("Missing references for the User Menu. Can't initialize Configuration Menu.");
                return;
            }


            this.FillDropdowns();

            // If the player has already started, setup runs now; otherwise it waits for
            // OnAfterStart.
            if (VSPlayer.Instance.IsInitialized)
            {
                this.InitializeAfterPlayerStart();
            }
            else
            {
                VSPlayer.OnAfterStart += this.InitializeAfterPlayerStart;
            }

            this.InitializeHapticsAmplitude();
            
            var configManager = GlobalManager.Instance.ConfigManager;
            // Controls are filled now only if the configuration has loaded; later loads arrive
            // through the subscription below.
            if (configManager.Initialized)
            {
                this.UpdateUserConfiguration(configManager);
            }

            // event subscriptions
            configManager.OnUserConfigurationUpdated += UpdateUserConfiguration;

            // The menu's size and anchored position are captured once, at the end of Awake.
            var menuRectTransform = this.m_menuWithTabsGenerator.GetMenuRectTransform();
            this.m_fixedSizeVector = menuRectTransform.rect.size;
            this.m_fixedAnchoredPosition = menuRectTransform.anchoredPosition;
        }
        
        protected override void UpdateUserConfiguration(ConfigurationManager configurationManager)
        {
            this.m_speedSlider.value = configurationManager.ExportedSpeed;
            this.m_speedSliderVertical.value = configurationManager.ExportedSpeedVertical;
            this.m_stepHeightSlider.value = this.m_moveManager.MaxStepHeight;

            // Invariant culture keeps a period as the decimal mark. The text is then cut, not
            // rounded, to four characters: 1.7523 gives 1.75 and 12.345 gives 12.3.
            var userHeight = configurationManager.PlayerHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (userHeight.Length > 4)
            {
                userHeight = userHeight.Substring(0, 4);
            }
            this.m_userHeightInputField.text = userHeight;
            
            this.SetAutoGrabValue();
        }

        protected override void UisInitializationAccordingToVrMode()
        {
            // Haptics controls are set up in both modes. Pressure controls are hidden outside VR
            // and left unchanged in VR.
            bool isVr = InputManager.IsVRMode();
            
            this.InitializeHapticsAmplitudeUIs(isVr);
            
            // hide pressure sensitivity related UIs for non VR mode
            if(!isVr)
            {
                InitializePressureUIs(false);
            }
        }


        #region Events
        protected override void InitializeAfterPlayerStart()
        {
            this.UisInitializationAccordingToVrMode();
            
            // The flag is set only after the VR-dependent setup, whether that ran from Awake or
            // from the OnAfterStart event.
            m_isInitialized = true; 
        }

        protected override void OnDestroy()
        {
            // Unsubscribe from events when this object is destroyed
            VSPlayer.OnAfterStart -= this.InitializeAfterPlayerStart;
            this.m_userManager.OnVisibilityChanged.RemoveListener(this.SetWorldDisplay);
            this.m_userManager.OnInteractionModeChanged.RemoveListener(this.SetInteractionMode);
            this.m_userManager.OnAutoGrabToggleChanged.RemoveListener(this.SetAutoGrabValue);
            this.m_displayManager.OnPanoVisibilityChanged.RemoveListener(this.SetStationVisibility);
            this.m_displayManager.OnModelsVisibilityChanged.RemoveListener(this.SetModelVisibility);
            this.m_displayManager.OnPointCloudChanged.RemoveListener(this.SetPointCloudVisibility);
            this.m_moveManager.OnStepHeightChange.RemoveListener(this.SetStepHeight);
            GlobalManager.Instance.ConfigManager.OnUserConfigurationUpdated -= UpdateUserConfiguration;
        }
        # endregion Events
    }
}
