using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Script.DayCycle;
using Script.General;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using Script.PowerWall;
using Script.Tools;
using Script.Tools.Measures;
using Script.UserMovement;
using Script.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using Script.IHM;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.PostProcessing;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Valve.VR;
using VS;
using VS.Interaction;
using Debug = UnityEngine.Debug;
using NORRINO.Scripts;
using Sirenix.Utilities;
using TMPro;

namespace Script.CONFIGURATION
{
    public class ConfigurationMenu : MonoBehaviour
    {
        /// <summary>
        /// Shared haptics frequency used when a hand interaction vibrates; its setter is private
        /// and nothing in this class assigns it after the initializer.
        /// </summary>
        public static float HandInteractionHapticsFrequency { get; private set; } = 20.0f;
        /// <summary>
        /// Shared haptics duration; like the frequency, it keeps its initializer value because only
        /// this class can set it and it never does.
        /// </summary>
        public static float HandInteractionHapticsDuration { get; private set; } = 0.05f;
        /// <summary>
        /// Shared haptics amplitude; starts at 0.2 and is replaced by UpdateHapticsAmplitude with
        /// the non-linear mapping of the vibration slider as soon as Awake calls
        /// InitializeHapticsAmplitude.
        /// </summary>
        public static float HandInteractionHapticsAmplitude { get; private set; } = 0.2f;

        /// <summary>
        /// Tab generator whose menu RectTransform is measured in Awake and resized by
        /// ChangeScreenSize; Awake falls back to GetComponent when the inspector leaves it empty.
        /// </summary>
        [SerializeField]
        protected MenuWithTabsGenerator m_menuWithTabsGenerator;

        /// <summary>
        /// Tab that ChangeTab opens from Start; ChangeDefaultStateToUserCommands overwrites it at
        /// runtime.
        /// </summary>
        [SerializeField]
        private Sublets m_initialShownSublet;

        /// <summary>
        /// Identifies the menu tabs; ChangeTab, GetMenuPanel and GetMenuTabButton switch on it, and
        /// License has a case in none of them, so selecting it opens nothing and returns null.
        /// </summary>
        public enum Sublets
        {
            UserHelp,
            UserParameters,
            PointCloud,
            ThirdPersonView,
            License,
            Plan,
            UserCommands
        }
        
        /// <summary>
        /// Position of each quality level in the quality dropdown; FillDropdowns adds one option
        /// per name in declaration order, so the dropdown index equals the enum value.
        /// </summary>
        public enum QualityIndexValuesOrder
        {
             Max,
             Optimale, 
             Moyenne, 
             Basse,
             Min 
        }

        /// <summary>
        /// Frustum coefficient stored in ConfigManager for each quality level, paired by name with
        /// QualityIndexValuesOrder; for example Moyenne stores 6 and shows at dropdown index 2.
        /// </summary>
        public enum QualityIndexValuesFrustumValues
        {
            Max = 2,
            Optimale = 3, 
            Moyenne = 6, 
            Basse = 10,
            Min = 100 
        }

        /// <summary>
        /// Colour that RebuildGraphics applies to every label in m_titlesWithColorChanges.
        /// </summary>
        [SerializeField]
        private Color m_titlesColor;
        [SerializeField] 
        private List<TextMeshProUGUI> m_titlesWithColorChanges = new List<TextMeshProUGUI>();

        [SerializeField]
        private GameObject m_userParameterMenuGo;

        [SerializeField]
        private Button m_userParametersSublet;
        
        
        /// <summary>
        /// The attribute lets Unity load a reference serialized under the given name into this
        /// field, so existing scenes keep their button link.
        /// </summary>
        [FormerlySerializedAs("m_undoPosInputFieldLock")]
        [SerializeField]
        private Button m_savePosInputFieldLockButton;
        
        /// <summary>
        /// Undo button for the position fields; shown only while they are locked.
        /// </summary>
        [SerializeField]
        private Button m_undoPosInputFieldLockButton;
        
        /// <summary>
        /// The three position fields are overwritten every frame with the stored player position in
        /// XYZ order, truncated to integers, unless m_isPositionInputFieldsUpdateLocked is set;
        /// ApplyPositionUtilisateur parses them back.
        /// </summary>
        [SerializeField]
        protected TMP_InputField m_xPosInputField;

        [SerializeField]
        protected TMP_InputField m_yPosInputField;

        [SerializeField]
        protected TMP_InputField m_zPosInputField;

        /// <summary>
        /// Navigation mode dropdown; its options come from NavigationModeOptions.navMode and its
        /// index is compared with MoveManager.MovementMode values in ApplyNavigationMode.
        /// </summary>
        [SerializeField]
        private TMP_Dropdown m_navModeDropDown;

        /// <summary>
        /// Caption localizer updated by OnNavigationModeValueChanged with the key of the selected
        /// navigation mode.
        /// </summary>
        [SerializeField]
        private LocalizeStringEvent m_navModeStringEvent;

        /// <summary>
        /// Hand selector; its index is compared with HandType values to decide which hand's
        /// navigation mode is shown and written.
        /// </summary>
        [SerializeField]
        private TMP_Dropdown m_navHandDropDown;

        [SerializeField]
        private LocalizeStringEvent m_navHandStringEvent;


        /// <summary>
        /// Label showing the horizontal speed slider value, truncated to four characters by
        /// SliderPasH.
        /// </summary>
        [SerializeField]
        protected TextMeshProUGUI  m_speedValue;

        [SerializeField]
        private TextMeshProUGUI m_speedValueVertical;

        /// <summary>
        /// Horizontal speed slider; UpdateUserConfiguration loads it from
        /// ConfigManager.ExportedSpeed and ApplyPasDepH writes it back.
        /// </summary>
        [SerializeField]
        protected Slider m_speedSlider;

        /// <summary>
        /// Vertical speed slider, loaded from ExportedSpeedVertical and written back by
        /// ApplyPasDepV.
        /// </summary>
        [SerializeField]
        protected Slider m_speedSliderVertical;

        [SerializeField]
        private TextMeshProUGUI m_stepHeightValue;

        /// <summary>
        /// Step height slider, kept in sync with MovementsManager.MaxStepHeight in both directions.
        /// </summary>
        [SerializeField]
        protected Slider m_stepHeightSlider;

        /// <summary>
        /// Optional pressure sensor toggle; every use is null-checked, and a missing toggle counts
        /// as enabled when the sensor state is sent to InputManager.
        /// </summary>
        [SerializeField]
        private Toggle m_usePressureSensorToggle;

        /// <summary>
        /// Pressure tolerance slider whose value is passed to InputManager with the sensor state.
        /// </summary>
        [SerializeField]
        protected Slider m_toleranceSlider;

        [SerializeField]
        protected TextMeshProUGUI m_toleranceText;

        /// <summary>
        /// Vibration slider; its linear value is converted into HandInteractionHapticsAmplitude.
        /// </summary>
        [SerializeField]
        protected Slider m_vibrationSlider;

        [SerializeField]
        protected TextMeshProUGUI m_vibrationValueText;
        
        /// <summary>
        /// Language dropdown; its index is cast to Language, so option 0 and 1 follow the enum
        /// order used by FillDropdowns.
        /// </summary>
        [SerializeField]
        private TMP_Dropdown m_localeOptionDropDown;

        [SerializeField]
        private LocalizeStringEvent m_localizeStringEvent;

        [SerializeField]
        private TextMeshProUGUI m_switchDesktopVrText;

        /// <summary>
        /// Player height field, filled from ConfigManager.PlayerHeight truncated to four characters
        /// and parsed back by ApplyUsersHeight.
        /// </summary>
        [SerializeField]
        protected TMP_InputField m_userHeightInputField;

        [SerializeField]
        private Toggle m_realisticMotionToggle;

        [SerializeField]
        private Button m_switchDesktopVrButton;

        [SerializeField]
        private GameObject m_pointCloudMenuGo;

        [SerializeField]
        private Button m_pointCloudSublet;

        [SerializeField]
        private TMP_Dropdown m_qualityIndexDropDown;

        [SerializeField]
        private LocalizeStringEvent m_qualityIndexStringEvent;

        [SerializeField]
        private Button m_userHelpSublet;

        [SerializeField]
        private TextMeshProUGUI m_tooltipsButtonText;

        [SerializeField]
        private GameObject m_userHelpMenuGo;

        [SerializeField]
        private TextMeshProUGUI m_teleportBackAndForthText;

        [SerializeField]
        private Button m_thirdViewSublet;

        /// <summary>
        /// Current full-screen state, flipped at the start of each ChangeScreenSize call; the
        /// serialized value is the state assumed at launch.
        /// </summary>
        [SerializeField]
        private bool m_isFullScreen;

        [SerializeField]
        private Image m_fullScreenButtonImage;

        [SerializeField]
        private Sprite m_returnToNormalSprite;

        [SerializeField]
        private Sprite m_goToFullScreenSprite;

        /// <summary>
        /// Normal menu size; Awake overwrites the inspector value with the measured menu rect, and
        /// ChangeScreenSize uses it both for the aspect ratio and to restore the size.
        /// </summary>
        [SerializeField]
        protected Vector2 m_fixedSizeVector;

        [SerializeField]
        private GameObject m_controlAreaGo;

        /// <summary>
        /// Normal anchored position of the menu, captured in Awake and restored when leaving full
        /// screen.
        /// </summary>
        [SerializeField]
        protected Vector2 m_fixedAnchoredPosition;

        /// <summary>
        /// Parent that the menu is moved under while full screen.
        /// </summary>
        [SerializeField]
        private GameObject m_anchorGo;

        /// <summary>
        /// Panel hidden in full screen and shown again when returning to normal size.
        /// </summary>
        [FormerlySerializedAs("m_menuPanel")]
        [SerializeField]
        private GameObject m_controlPanel;

        [SerializeField]
        private Button m_planSublet;

        [SerializeField]
        private Toggle m_undisplayExtraInfoToggle;

        /// <summary>
        /// Set once InitializeAfterPlayerStart has run; DisplayOrHideGui ignores calls until then.
        /// </summary>
        protected bool m_isInitialized = false;

        [SerializeField]
        private Button m_buttonToActivateAtLaunch;

        [SerializeField]
        private Toggle m_pointCloudDisplayToggle;

        [SerializeField]
        private Toggle m_maquette3DDisplayToggle;

        [SerializeField]
        private Toggle m_stationDisplayToggle;

        [SerializeField]
        private TMP_Dropdown m_interactionDropdown;
        
        [SerializeField]
        private LocalizeStringEvent m_interactionStringEvent;

        [SerializeField]
        private Toggle m_blurToggle;

        [SerializeField]
        private TMP_Dropdown m_worldDisplayDropdown;

        [SerializeField]
        private LocalizeStringEvent m_worldDisplayStringEvent;

        [SerializeField]
        private Toggle m_globalLightToggle;

        [SerializeField]
        private TMP_Dropdown m_lodDisplayDropdown;

        // User commands ui :
        [SerializeField]
        private Button m_userCommandsSublet;

        [SerializeField]
        private GameObject m_userCommandsImgDesktopGo;

        [SerializeField]
        private GameObject m_userCommandsImgVRGo;

        [SerializeField]
        private GameObject m_userCommandsImgVRViveProGo;

        [SerializeField]
        private GameObject m_userCommandsImgVRValveIndexGo;

        [SerializeField]
        private GameObject m_userCommandsImgPowerWallGo;

        [SerializeField]
        private Toggle m_userCommandsToggle;

        /// <summary>
        /// Chooses between controller and desktop command images in ShowControllerUserCmd; starts
        /// false and is flipped only by OnClickToggle, independently of the toggle's isOn.
        /// </summary>
        private bool m_userCommandsToggleIsClicked;

        // Auto grip
        [SerializeField]
        private Toggle m_autoGrabToggle;

        /// <summary>
        /// Raised at the end of every run of CoroutineSwitchDesktopVRPowerWall, whether the
        /// PowerWall was turned on or not.
        /// </summary>
        public static event Action ActionOnPowerWallButtonClicked;

        protected DisplayManager m_displayManager;
        protected UserManager m_userManager;
        protected MoveManager m_moveManager;

        /// <summary>
        /// Provides the navigation mode keys; the list order is the option order of
        /// m_navModeDropDown.
        /// </summary>
        protected NavigationModeOptions m_navigationModeOptions;

        /// <summary>
        /// Post-processing profile of the camera current at Start; blur reads and writes go through
        /// it.
        /// </summary>
        private PostProcessingProfile m_postProcessingProfile;

        /// <summary>
        /// Cached delegate so the same instance can be removed and re-added on the white-room
        /// teleport action.
        /// </summary>
        private SteamVR_Action_Boolean.StateDownHandler m_teleportInWhiteRoomHandler;

        /// <summary>
        /// PowerWall tab button, made interactable when PowerWallManager reports that it is
        /// initialized.
        /// </summary>
        [SerializeField]
        private Button m_PowerWallTabButton;

        [SerializeField]
        private TMP_Text m_textButtonPowerWall;

        [SerializeField]
        private TMP_Text m_textUserIPDValue;

        [SerializeField]
        private TMP_Text m_textVirtualIPDValue;

        [SerializeField]
        private TMP_Text m_textVerticalRotationSpeedValue;

        [SerializeField]
        private TMP_Text m_textHorizontalRotationSpeedValue;

        [SerializeField]
        private TMP_Text m_textPaletteDistanceValue;

        [SerializeField]
        private TMP_Text m_textMontreDistanceValue;

        [SerializeField]
        private TMP_Text m_textFingerSizeMultiplierValue;

        [SerializeField]
        private TMP_Text m_textTabletsSizeMultiplierValue;

        [SerializeField]
        private TMP_Text m_textFileBrowserDoubleClickDeltaTimeValue;

        /// <summary>
        /// Collision limit shared statically; UpdateMaxCollisionNumber sets it from a slider,
        /// rounding to an integer.
        /// </summary>
        public static int MAX_NUMBER_COLLISIONS_BEFORE_DETACHED { get; private set; } = 3;

        /// <summary>
        /// While true, UpdatePositionInputFields leaves the typed coordinates alone instead of
        /// overwriting them each frame.
        /// </summary>
        private bool m_isPositionInputFieldsUpdateLocked;

        [SerializeField]
        private TextMeshProUGUI m_collisionValueText;

        [SerializeField]
        private TextMeshProUGUI m_fpsText;

        public virtual void Awake()
        {
            // Both managers come from the GlobalManager singleton, so it must already exist when
            // this Awake runs.
            m_userManager = GlobalManager.Instance.UserManager;
            m_moveManager = GlobalManager.Instance.MovementsManager;

            // FPS and global light events from the lighting optimizer drive the FPS label and the
            // global light toggle.
            GlobalManager.Instance.LightingOptimizator.OnFpsUpdated += OnFpsUpdate;
            GlobalManager.Instance.LightingOptimizator.OnGlobalLightUpdated += UpdateGlobalLightToggle;

            // Falls back to a tab generator on the same GameObject; the rect measured at the end
            // of Awake depends on it.
            if (m_menuWithTabsGenerator == null)
            {
                m_menuWithTabsGenerator = GetComponent<MenuWithTabsGenerator>();
            }

            // The navigation options must be built before FillDropdowns reads navMode.
            m_navigationModeOptions = new NavigationModeOptions();
            m_navigationModeOptions.UpdateOptions();

            // Returning here skips everything below, including dropdown filling and the player and
            // configuration subscriptions, so the menu stays uninitialized.
            if (!m_userHelpSublet || !m_tooltipsButtonText || !m_teleportBackAndForthText ||
                !m_undisplayExtraInfoToggle)
            {
                Debug.LogError("Missing references for the User Helper Menu. Can't initialize Configuration Menu.");
                return;
            }

            if (!m_navModeDropDown || !m_xPosInputField || !m_yPosInputField || !m_zPosInputField || !m_speedValue ||
                !m_speedSlider || !m_toleranceSlider || !m_toleranceText || !m_vibrationSlider ||
                !m_vibrationValueText)
            {
                Debug.LogError("Missing references for the User Menu. Can't initialize Configuration Menu.");
                return;
            }

            // Options must exist before the locale handler is subscribed, because
            // LocalizeDropdowns rewrites options by index and would go out of range on empty
            // lists.
            FillDropdowns();
            LocalizationSettings.SelectedLocaleChanged += LocalizeDropdowns;

            // If the player has already started, the deferred setup runs immediately; otherwise it
            // waits for OnAfterStart, and OnDestroy removes both handlers either way.
            if (VSPlayer.Instance.IsInitialized)
            {
                LinkToTeleportInWhiteRoom();
                InitializeAfterPlayerStart();
            }
            else
            {
                VSPlayer.OnAfterStart += LinkToTeleportInWhiteRoom;
                VSPlayer.OnAfterStart += InitializeAfterPlayerStart;
            }

            // Computes the starting haptics amplitude from the slider's initial value, replacing
            // the 0.2 default.
            InitializeHapticsAmplitude();

            ConfigurationManager configManager = GlobalManager.Instance.ConfigManager;
            if (configManager.Initialized)
            {
                // Loads the current configuration into the UI now if it is ready; the subscription
                // below covers later updates, including a first load that has not happened yet.
                UpdateUserConfiguration(configManager);
            }

            configManager.OnUserConfigurationUpdated += UpdateUserConfiguration;

            // The measured size and position become the normal layout restored by
            // ChangeScreenSize.
            RectTransform rectTransform = m_menuWithTabsGenerator.GetMenuRectTransform();
            m_fixedSizeVector = rectTransform.rect.size;
            m_fixedAnchoredPosition = rectTransform.anchoredPosition;

            // Command images and the switch button text are refreshed after every switch between
            // VR and desktop.
            VSPlayer.OnAfterSwitchingToVr += OnUserCommandsImgChange; 
            VSPlayer.OnAfterSwitchingToDesktop += OnUserCommandsImgChange; 

            VSPlayer.OnAfterSwitchingToDesktop += UpdateLocalizationSwitchVrDesktop;
            VSPlayer.OnAfterSwitchingToVr += UpdateLocalizationSwitchVrDesktop;
            
            if (m_lodDisplayDropdown)
            {
                // SetValueWithoutNotify shows the current LOD method without firing
                // onValueChanged; the cast assumes dropdown indexes follow the
                // LodOptimizationInput order, as in ChangePlayerLodOptimization.
                m_lodDisplayDropdown.SetValueWithoutNotify((int)GlobalManager.Instance.LightingOptimizator.CurrentLodMethod);
            }
        }

        /// <summary>
        /// Appends localized options to each dropdown; options are added rather than replaced, so a
        /// second call would duplicate them.
        /// </summary>
        protected void FillDropdowns()
        {
            foreach (string mode in m_navigationModeOptions.navMode)
            {
                // Each label is looked up in the ConfigurationIHM table using the navigation mode
                // key itself.
                m_navModeDropDown.options.Add(
                    new TMP_Dropdown.OptionData(LocalizationUtil.GetLocalizedString("ConfigurationIHM", mode)));
            }

            // Changing the hand selector calls UpdateNavMode so the mode dropdown shows the mode
            // stored for that hand.
            m_navHandDropDown.onValueChanged.AddListener(UpdateNavMode);
            // The loop casts each index back to the enum, so option i names enum value i; this
            // matches only while the enum values run from zero without gaps.
            int numberOfHands = Enum.GetNames(typeof(HandType)).Length;
            for (int i = 0; i < numberOfHands; i++)
            {
                m_navHandDropDown.options.Add(
                    new TMP_Dropdown.OptionData(
                        LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((HandType)i).ToString())));
            }

            int numberOfInteractionModes = Enum.GetNames(typeof(UserManager.InteractionMode)).Length;
            for (int i = 0; i < numberOfInteractionModes; i++)
            {
                m_interactionDropdown.options.Add(
                    new TMP_Dropdown.OptionData(
                        LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((UserManager.InteractionMode)i).ToString())));
            }

            int numberOfWorldModes = Enum.GetNames(typeof(UserManager.Visibility)).Length;
            for (int i = 0; i < numberOfWorldModes; i++)
            {
                m_worldDisplayDropdown.options.Add(
                    new TMP_Dropdown.OptionData(
                        LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((UserManager.Visibility)i).ToString())));
            }

            int numberOfQualityIndexes = Enum.GetNames(typeof(QualityIndexValuesOrder)).Length;
            for (int i = 0; i < numberOfQualityIndexes; i++)
            {
                m_qualityIndexDropDown.options.Add(
                    new TMP_Dropdown.OptionData(
                        LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((QualityIndexValuesOrder)i).ToString())));
            }

            // Maps the stored coefficient to a dropdown index, for example coefficient 10 matches
            // Basse and selects index 3; any other coefficient matches no case and leaves the
            // dropdown value as it was. Setting value fires onValueChanged.
            switch (GlobalManager.Instance.ConfigManager.FrustumCoefficient)
            {
                case (int)QualityIndexValuesFrustumValues.Max :
                    m_qualityIndexDropDown.value = (int)QualityIndexValuesOrder.Max;
                    break;
                case (int)QualityIndexValuesFrustumValues.Optimale:
                    m_qualityIndexDropDown.value = (int)QualityIndexValuesOrder.Optimale;
                    break;
                case (int)QualityIndexValuesFrustumValues.Moyenne:
                    m_qualityIndexDropDown.value = (int)QualityIndexValuesOrder.Moyenne;
                    break;
                case (int)QualityIndexValuesFrustumValues.Basse:
                    m_qualityIndexDropDown.value = (int)QualityIndexValuesOrder.Basse;
                    break;
                case (int)QualityIndexValuesFrustumValues.Min:
                    m_qualityIndexDropDown.value = (int)QualityIndexValuesOrder.Min;
                    break;
            }

            // Language options follow the Language enum order, which ApplyLocaleOption relies on
            // when it maps index to locale.
            int numberOfValues = Enum.GetNames(typeof(Language)).Length;
            for (int i = 0; i < numberOfValues; i++)
            {
                m_localeOptionDropDown.options.Add(
                    new TMP_Dropdown.OptionData(
                        LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((Language)i).ToString())));
            }
        }

        /// <summary>
        /// Rewrites the text of existing options in place after a locale change, keeping the
        /// current selections; it assumes FillDropdowns has already added the same number of
        /// options.
        /// </summary>
        protected void LocalizeDropdowns(Locale locale)
        {
            // localize all values navigation mode
            int numberOfNavigationModes = m_navigationModeOptions.navMode.Count;
            for (int i = 0; i < numberOfNavigationModes; i++)
            {
                m_navModeDropDown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", m_navigationModeOptions.navMode[i]);
            }

            m_navHandDropDown.onValueChanged.AddListener(UpdateNavMode);
            int numberOfHands = Enum.GetNames(typeof(HandType)).Length;
            for (int i = 0; i < numberOfHands; i++)
            {
                m_navHandDropDown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((HandType)i).ToString());
            }

            // localize interaction modes
            int numberOfInteractionModes = Enum.GetNames(typeof(UserManager.InteractionMode)).Length;
            for (int i = 0; i < numberOfInteractionModes; i++)
            {
                m_interactionDropdown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((UserManager.InteractionMode)i).ToString());
            }

            // localize world display modes
            int numberOfWorldModes = Enum.GetNames(typeof(UserManager.Visibility)).Length;
            for (int i = 0; i < numberOfWorldModes; i++)
            {
                m_worldDisplayDropdown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((UserManager.Visibility)i).ToString());
            }

            // localize quality index modes
            int numberOfQualityIndexes = Enum.GetNames(typeof(QualityIndexValuesOrder)).Length;
            for (int i = 0; i < numberOfQualityIndexes; i++)
            {
                m_qualityIndexDropDown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((QualityIndexValuesOrder)i).ToString());
            }

            // localize language options
            int numberOfValues = Enum.GetNames(typeof(Language)).Length;
            for (int i = 0; i < numberOfValues; i++)
            {
                m_localeOptionDropDown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((Language)i).ToString());
            }
        }

        /// <summary>
        /// The sublet that should be open when we enter this menu
        /// </summary>
        public Sublets InitialOpenedSublet => m_initialShownSublet;

        /// <summary>
        /// Opens the initial tab by invoking the tab button's onClick as if it had been pressed;
        /// License matches no case and opens nothing.
        /// </summary>
        private void ChangeTab()
        {
            switch (m_initialShownSublet)
            {
                case Sublets.PointCloud:
                    m_pointCloudSublet.onClick?.Invoke();
                    break;
                case Sublets.UserHelp:
                    m_userHelpSublet.onClick?.Invoke();
                    break;
                case Sublets.UserParameters:
                    m_userParametersSublet.onClick?.Invoke();
                    break;
                case Sublets.ThirdPersonView:
                    m_thirdViewSublet.onClick?.Invoke();
                    break;
                case Sublets.Plan:
                    m_planSublet.onClick?.Invoke();
                    break;
                case Sublets.UserCommands:
                    m_userCommandsSublet.onClick.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Returns the panel for the three tabs that have one; every other value, ThirdPersonView
        /// included, yields null.
        /// </summary>
        public GameObject GetMenuPanel(Sublets sublets)
        {
            switch (sublets)
            {
                case Sublets.UserHelp:
                    return m_userHelpMenuGo;
                case Sublets.UserParameters:
                    return m_userParameterMenuGo;
                case Sublets.PointCloud:
                    return m_pointCloudMenuGo;
                case Sublets.ThirdPersonView:
                    return null;
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Returns the tab button for the same three tabs; every other value yields null.
        /// </summary>
        public Button GetMenuTabButton(Sublets sublets)
        {
            switch (sublets)
            {
                case Sublets.UserHelp:
                    return m_userHelpSublet;
                case Sublets.UserParameters:
                    return m_userParametersSublet;
                case Sublets.PointCloud:
                    return m_pointCloudSublet;
                case Sublets.ThirdPersonView:
                    return null;
                default:
                    return null;
            }
        }

        #region Lifecycle

        // Start is called before the first frame update
        void Start()
        {
            // The initial tab is opened before manager listeners are added.
            ChangeTab();
            // From here on, changes made elsewhere in UserManager are reflected into the dropdowns
            // and auto grab toggle.
            m_userManager.OnVisibilityChanged.AddListener(SetWorldDisplay);
            m_userManager.OnInteractionModeChanged.AddListener(SetInteractionMode);
            m_userManager.OnAutoGrabToggleChanged.AddListener(SetAutoGrabValue);
            // The profile is taken from whichever camera is current at Start; later blur calls and
            // the OnDestroy cleanup use this same profile.
            m_postProcessingProfile = VSPlayer.Instance.GetCurrentCamera().GetComponent<PostProcessingBehaviour>()
                .profile;
            m_postProcessingProfile.OnBlurDisplayChanged.AddListener(SetBlurDisplay);
            // The display manager is assigned only here, so the Toggle* and Set*Visibility methods
            // log an error and return if called before Start.
            m_displayManager = GlobalManager.Instance.DisplayManager;
            m_displayManager.OnPanoVisibilityChanged.AddListener(SetStationVisibility);
            m_displayManager.OnModelsVisibilityChanged.AddListener(SetModelVisibility);
            m_displayManager.OnPointCloudChanged.AddListener(SetPointCloudVisibility);
            m_moveManager.OnStepHeightChange.AddListener(SetStepHeight);
            // The teleport label follows every application state change, not only the teleport
            // button.
            AppState.OnChange += UpdateUserHelpTeleportText;
            // Must run after m_displayManager is assigned, since it reads the display manager's
            // visibility flags.
            InitializeDataVisibility();
            // If initial loading is still running, the chosen locale is applied once it ends; if
            // it has already ended, nothing is applied here.
            if (!LaunchingBehaviour.InitialLoadingEnded)
            {
                LaunchingBehaviour.OnEndInitialLoadingAction += ApplyLocaleOption;
            }

            // The PowerWall tab unlocks when its manager finishes initializing, and leaving VR for
            // desktop shuts PowerWall mode down.
            GlobalManager.Instance.PowerWallManager.ActionPowerWallManagerIsInitialized += UnblockPowerWallMenu;
            VSPlayer.OnAfterSwitchingToDesktop += TryExitPowerWallMode;
        }

        /// <summary>
        /// Changes the remembered tab and opens it at once.
        /// </summary>
        public void ChangeDefaultStateToUserCommands()
        {
            m_initialShownSublet = Sublets.UserCommands;
            ChangeTab();
        }

        private void InitializeDataVisibility()
        {
            // Setting isOn fires each toggle's onValueChanged event.
            m_pointCloudDisplayToggle.isOn = m_displayManager.PointCloudVisibility;
            m_maquette3DDisplayToggle.isOn = m_displayManager.ModelsVisibility;
            m_stationDisplayToggle.isOn = m_displayManager.PanoramicVisibility;

            // Blur, interaction mode and world display are pulled from their managers in the same
            // way as the visibility toggles.
            SetBlurDisplay();
            SetInteractionMode();
            SetWorldDisplay();
        }

        /// <summary>
        /// This function aims to migrate the old method using SteamVR_Events.menuAction.AddListener to the new method
        /// using InputManager.Instance.TeleportInWhiteRoom.AddOnStateDownListener when player exits a project to go back to Home scene.
        /// That way we won't override any other existing listeners on the menu action.
        /// </summary>
        private void LinkToTeleportInWhiteRoom()
        {
            try
            {
                // If InputManager or its action is missing, the calls below throw and the catch
                // writes the exception to the console instead of stopping Awake or the
                // OnAfterStart handlers.
                SteamVR_Action_Boolean whiteRoomTeleportAction =
                    InputManager.Instance?.TeleportInWhiteRoom;

                // The handler is created once so removal below matches an earlier registration.
                if (m_teleportInWhiteRoomHandler == null)
                {
                    m_teleportInWhiteRoomHandler = (action, type) =>
                    {
                        UpdateUserHelpTeleportText();
                    };
                }
                
                // Removing before adding keeps a single registration when this method runs more
                // than once.
                whiteRoomTeleportAction.RemoveOnStateDownListener(m_teleportInWhiteRoomHandler, SteamVR_Input_Sources.Any);
                
                whiteRoomTeleportAction.AddOnStateDownListener(m_teleportInWhiteRoomHandler, SteamVR_Input_Sources.Any);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
            }
        }

        protected virtual void OnDestroy()
        {
            // Undoes the subscriptions made in Awake and Start so destroyed menus do not receive
            // manager or player events.
            GlobalManager.Instance.LightingOptimizator.OnFpsUpdated -= OnFpsUpdate;
            LocalizationSettings.SelectedLocaleChanged -= LocalizeDropdowns;
            m_postProcessingProfile.OnBlurDisplayChanged.RemoveListener(SetBlurDisplay);
            VSPlayer.OnAfterStart -= InitializeAfterPlayerStart;
            VSPlayer.OnAfterStart -= LinkToTeleportInWhiteRoom;
            VSPlayer.OnAfterSwitchingToVr -= OnUserCommandsImgChange;
            VSPlayer.OnAfterSwitchingToDesktop -= OnUserCommandsImgChange; 
            VSPlayer.OnAfterSwitchingToDesktop -= UpdateLocalizationSwitchVrDesktop;
            VSPlayer.OnAfterSwitchingToVr -= UpdateLocalizationSwitchVrDesktop;
            AppState.OnChange -= UpdateUserHelpTeleportText;

            // Only removes the teleport listener if LinkToTeleportInWhiteRoom created it.
            if (m_teleportInWhiteRoomHandler != null)
            {
                InputManager.Instance?.TeleportInWhiteRoom.RemoveOnStateDownListener(m_teleportInWhiteRoomHandler,
                    SteamVR_Input_Sources.Any);
            }
            
            m_userManager.OnVisibilityChanged.RemoveListener(SetWorldDisplay);
            m_userManager.OnInteractionModeChanged.RemoveListener(SetInteractionMode);
            m_userManager.OnAutoGrabToggleChanged.RemoveListener(SetAutoGrabValue);
            m_displayManager.OnPanoVisibilityChanged.RemoveListener(SetStationVisibility);
            m_displayManager.OnModelsVisibilityChanged.RemoveListener(SetModelVisibility);
            m_displayManager.OnPointCloudChanged.RemoveListener(SetPointCloudVisibility);
            m_moveManager.OnStepHeightChange.RemoveListener(SetStepHeight);
            GlobalManager.Instance.ConfigManager.OnUserConfigurationUpdated -= UpdateUserConfiguration;
            GlobalManager.Instance.PowerWallManager.ActionPowerWallManagerIsInitialized -= UnblockPowerWallMenu;
            VSPlayer.OnAfterSwitchingToDesktop -= TryExitPowerWallMode;
        }
        #endregion Lifecycle

        #region User Tab

        /// <summary>
        /// Shows the stored navigation mode for the selected hand; the default argument 0 is used
        /// when called without a value, and indexes matching neither hand leave the dropdown
        /// unchanged.
        /// </summary>
        private void UpdateNavMode(int value = 0)
        {
            switch (value)
            {
                case (int)HandType.LeftHand:
                    m_navModeDropDown.value = (int)GlobalManager.Instance.ConfigManager.NavigationMode;
                    break;
                case (int)HandType.RightHand:
                    m_navModeDropDown.value = (int)GlobalManager.Instance.ConfigManager.NavigationModeRightHand;
                    break;
                // Do not apply any navigation mode for other cases
            }
        }

        /// <summary>
        /// Runs from Awake when the configuration is ready and on each OnUserConfigurationUpdated;
        /// derived classes can extend it.
        /// </summary>
        protected virtual void UpdateUserConfiguration(ConfigurationManager configurationManager)
        {
            UpdateNavMode(m_navHandDropDown.value);
            m_speedSlider.value = configurationManager.ExportedSpeed;
            m_speedSliderVertical.value = configurationManager.ExportedSpeedVertical;
            SetStepHeight();
            // The height is printed with the invariant culture and cut to four characters without
            // rounding, for example 1.7549 becomes "1.75" and 12.345 becomes "12.3".
            string playerHeight = configurationManager.PlayerHeight.ToString(CultureInfo.InvariantCulture);
            if (playerHeight.Length > 4)
            {
                playerHeight = playerHeight.Substring(0, 4);
            }

            m_userHeightInputField.text = playerHeight;
            
            // Update dropdown localization ui
            if (m_localeOptionDropDown)
            {
                // Langue must equal the exact strings written by ApplyLocaleOption; any other
                // value leaves the language dropdown and caption unchanged.
                if (configurationManager.Langue == "FRANCAIS")
                {
                    m_localeOptionDropDown.value = 0;
                    m_localeOptionDropDown.captionText.text = "Français";
                }
                else if (configurationManager.Langue == "ENGLISH")
                {
                    m_localeOptionDropDown.value = 1;
                    m_localeOptionDropDown.captionText.text = "English";
                }
            }

            // Autograb
            SetAutoGrabValue();
        }

        /// <summary>
        /// Applies position, navigation mode, horizontal speed, step height, quality and language
        /// in that order inside ExecuteActionThenUpdate; vertical speed and player height are not
        /// part of this batch.
        /// </summary>
        public void ApplyAllChangesConf() //Pour appliquer les autres paramètres
        {
            GlobalManager.Instance.ConfigManager.ExecuteActionThenUpdate(() =>
            {
                ApplyPositionUtilisateur();
                ApplyNavigationMode();
                ApplyPasDepH();
                ApplyStepHeight();
                ApplyFrustumCoef();
                ApplyLocaleOption();
            });
        }

        /// <summary>
        /// Copies the slider value into a legacy InputField as invariant text, so 0.5 is written
        /// "0.5" whatever the current culture.
        /// </summary>
        public void Slider(InputField inputField, Slider slider) //Sert a synchroniser le slider avec le test  input
        {
            inputField.text = slider.value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Dispatches on the label's text, which must match one of the keys exactly and
        /// case-sensitively; anything else only logs.
        /// </summary>
        public void ApplySingleChanges(TextMeshProUGUI textMeshProUGUI) //Pour appliquer un paramètre en ciblant son nom
        {
            switch (textMeshProUGUI.text) //valeur d'entrée
            {
                case "PosUti": ApplyPositionUtilisateur();
                    break;
                case "NavMode": ApplyNavigationMode();
                    break;
                case "Speed": ApplyPasDepH();
                    break;
                case "FrustumCoef": ApplyFrustumCoef();
                    break;
                default: Debug.Log("wrong entry");
                    break;
            }
        }

        /// <summary>
        /// Empty fields, or text that is not numeric (a lone sign), become "0" before parsing.
        /// </summary>
        public void ApplyPositionUtilisateur()
        {
            // Each coordinate that does not parse as an invariant float, such as an empty field or
            // a lone "-", is reset to "0" so the Parse calls below cannot throw; "1,234.5" is
            // accepted as 1234.5.
            if (!float.TryParse(m_xPosInputField.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out _))
                m_xPosInputField.text = "0";
            if (!float.TryParse(m_yPosInputField.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out _))
                m_yPosInputField.text = "0";
            if (!float.TryParse(m_zPosInputField.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out _))
                m_zPosInputField.text = "0";
            Vector3 vector = new Vector3(float.Parse(m_xPosInputField.text, CultureInfo.InvariantCulture.NumberFormat),
                float.Parse(m_yPosInputField.text, CultureInfo.InvariantCulture.NumberFormat),
                float.Parse(m_zPosInputField.text, CultureInfo.InvariantCulture.NumberFormat));
            // The fields show XYZ order, while ConfigManager stores the position in its XZY order;
            // UpdatePositionInputFields converts back the other way.
            vector = GlobalManager.Instance.ConfigManager.ChangeToXZYCoordinateSystem(vector);

            GlobalManager.Instance.ConfigManager.PlayerPosition = vector;
            // Unlocking lets Update resume refreshing the fields from the stored position.
            UnlockPositionInputFields();
        }

        public void ApplyUsersHeight()
        {
            float parsedHeight;
            // Only NumberStyles.Float is allowed here, so text with a group separator such as
            // "1,80" fails and a height of 0 is stored.
            if (!float.TryParse(m_userHeightInputField.text, NumberStyles.Float,
                    CultureInfo.InvariantCulture.NumberFormat, out parsedHeight))
            {
                parsedHeight = 0;
            }

            GlobalManager.Instance.ConfigManager.PlayerHeight = parsedHeight;
        }

        public void ApplyNavigationMode()
        {
            // Free is kept when the dropdown index matches none of the four movement modes.
            MoveManager.MovementMode selectedMode = MoveManager.MovementMode.Free;

            switch (m_navModeDropDown.value)
            {
                case (int)MoveManager.MovementMode.HorizontalNavigation:
                    selectedMode = MoveManager.MovementMode.HorizontalNavigation;
                    break;
                case (int)MoveManager.MovementMode.VerticalNavigation:
                    selectedMode = MoveManager.MovementMode.VerticalNavigation;
                    break;
                case (int)MoveManager.MovementMode.Teleportation:
                    selectedMode = MoveManager.MovementMode.Teleportation;
                    break;
                case (int)MoveManager.MovementMode.Free:
                    selectedMode = MoveManager.MovementMode.Free;
                    break;
            }

            // The chosen mode is written only for the hand selected in m_navHandDropDown.
            switch (m_navHandDropDown.value)
            {
                case (int)HandType.LeftHand:
                    GlobalManager.Instance.ConfigManager.NavigationMode = selectedMode;
                    break;
                case (int)HandType.RightHand:
                    GlobalManager.Instance.ConfigManager.NavigationModeRightHand = selectedMode;
                    break;
                // Do not apply any navigation mode for other cases
            }
        }
        
        public void ApplyLocaleOption()
        {
            // Does nothing until the localization system has loaded its locales.
            if (LocalizationSettings.AvailableLocales.Locales.IsNullOrEmpty())
            {
                return;
            }
            
            // Get dropdown 0 -> language is French
            // Get dropdown 1 -> language is English
            if (!m_localeOptionDropDown)
            {
                Debug.LogError("DropDown button for Language Setting isn't referenced.");
                return;
            }

            // French selects locale index 1 and English index 0, so this depends on the order of
            // the available locales and needs at least two of them. The Langue string stored here
            // is what UpdateUserConfiguration compares later.
            switch (m_localeOptionDropDown.value)
            {
                case (int)Language.French:
                    LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[1];
                    GlobalManager.Instance.ConfigManager.Langue = "FRANCAIS";
                    break;
                case (int)Language.English:
                    LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[0];
                    GlobalManager.Instance.ConfigManager.Langue = "ENGLISH";
                    break;
            }

            // Refreshes option labels directly; the Locale overload subscribed in Awake can also
            // run through SelectedLocaleChanged.
            LocalizeDropdowns();
        }
        
        /// <summary>
        /// Same in-place relabelling as the Locale overload, but without re-adding the hand
        /// selector listener.
        /// </summary>
        private void LocalizeDropdowns()
        {
            // localize language options
            int numberOfValues = Enum.GetNames(typeof(Language)).Length;
            for (int i = 0; i < numberOfValues; i++)
            {
                m_localeOptionDropDown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((Language)i).ToString());
            }
            
            int numberOfHands = Enum.GetNames(typeof(HandType)).Length;
            for (int i = 0; i < numberOfHands; i++)
            {
                m_navHandDropDown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((HandType)i).ToString());
            }
            int numberOfNavigationModes = m_navigationModeOptions.navMode.Count;
            for (int i = 0; i < numberOfNavigationModes; i++)
            {
                m_navModeDropDown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", m_navigationModeOptions.navMode[i]);
            }

            int numberOfInteractionModes = Enum.GetNames(typeof(UserManager.InteractionMode)).Length;
            for (int i = 0; i < numberOfInteractionModes; i++)
            {
                m_interactionDropdown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((UserManager.InteractionMode)i).ToString());
            }  

            int numberOfWorldModes = Enum.GetNames(typeof(UserManager.Visibility)).Length;
            for (int i = 0; i < numberOfWorldModes; i++)
            {
                m_worldDisplayDropdown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((UserManager.Visibility)i).ToString());
            }            
            
            // localize quality index modes
            int numberOfQualityIndexes = Enum.GetNames(typeof(QualityIndexValuesOrder)).Length;
            for (int i = 0; i < numberOfQualityIndexes; i++)
            {
                m_qualityIndexDropDown.options[i].text =
                    LocalizationUtil.GetLocalizedString("ConfigurationIHM", ((QualityIndexValuesOrder)i).ToString());
            }
        }

        /// <summary>
        /// Inverse of the mapping in FillDropdowns: dropdown index 1 (Optimale) stores coefficient
        /// 3, index 4 (Min) stores 100.
        /// </summary>
        public void ApplyFrustumCoef()
        {
            if (!m_qualityIndexDropDown)
            {
                Debug.LogError("DropDown button for Quality Index Setting isn't referenced.");
                return;
            }

            switch (m_qualityIndexDropDown.value)
            {
                case (int)QualityIndexValuesOrder.Max:
                    GlobalManager.Instance.ConfigManager.FrustumCoefficient = (int)QualityIndexValuesFrustumValues.Max;
                    break;
                case (int)QualityIndexValuesOrder.Optimale:
                    GlobalManager.Instance.ConfigManager.FrustumCoefficient = (int)QualityIndexValuesFrustumValues.Optimale;
                    break;
                case (int)QualityIndexValuesOrder.Moyenne:
                    GlobalManager.Instance.ConfigManager.FrustumCoefficient = (int)QualityIndexValuesFrustumValues.Moyenne;
                    break;
                case (int)QualityIndexValuesOrder.Basse:
                    GlobalManager.Instance.ConfigManager.FrustumCoefficient = (int)QualityIndexValuesFrustumValues.Basse;
                    break;
                case (int)QualityIndexValuesOrder.Min:
                    GlobalManager.Instance.ConfigManager.FrustumCoefficient = (int)QualityIndexValuesFrustumValues.Min;
                    break;
            }
        }

        /// <summary>
        /// Horizontal speed goes to ConfigManager, which exports it.
        /// </summary>
        public void ApplyPasDepH() //slider
        {
            GlobalManager.Instance.ConfigManager.ExportedSpeed = m_speedSlider.value;
        }

        public void ApplyPasDepV() //slider
        {
            GlobalManager.Instance.ConfigManager.ExportedSpeedVertical = m_speedSliderVertical.value;
        }

        /// <summary>
        /// Step height is written to MovementsManager, not ConfigManager, and SetStepHeight reads
        /// it back from there.
        /// </summary>
        public void ApplyStepHeight()
        {
            GlobalManager.Instance.MovementsManager.MaxStepHeight = m_stepHeightSlider.value;
        }

        /// <summary>
        /// The label shows the first four characters of the invariant value without rounding:
        /// 2.3456 shows "2.34", 10 shows "10" and 123.45 shows "123.".
        /// </summary>
        public void SliderPasH()
        {
            string speedValue = m_speedSlider.value.ToString(CultureInfo.InvariantCulture);
            speedValue = speedValue.Substring(0, Math.Min(speedValue.Length, 4));
            m_speedValue.SetText(speedValue);
        }

        public void SliderPasV()
        {
            string speedValueVertical = m_speedSliderVertical.value.ToString(CultureInfo.InvariantCulture);
            speedValueVertical = speedValueVertical.Substring(0, Math.Min(speedValueVertical.Length, 4));
            m_speedValueVertical.SetText(speedValueVertical);
        }

        public void SliderStepHeight()
        {
            string stepHeightValue = m_stepHeightSlider.value.ToString(CultureInfo.InvariantCulture);
            stepHeightValue = stepHeightValue.Substring(0, Math.Min(stepHeightValue.Length, 4));
            m_stepHeightValue.SetText(stepHeightValue);
        }

        /// <summary>
        /// Listener for OnStepHeightChange and also called from UpdateUserConfiguration; setting
        /// the slider value fires its onValueChanged event.
        /// </summary>
        protected void SetStepHeight()
        {
            m_stepHeightSlider.value = GlobalManager.Instance.MovementsManager.MaxStepHeight;
        }
        #endregion User Tab

        #region XR Settings
        /// <summary>
        /// Runs after VSPlayer has started, either from Awake or from OnAfterStart; m_isInitialized
        /// is set last, so DisplayOrHideGui stays blocked until the mode-specific UI is ready.
        /// </summary>
        protected virtual void InitializeAfterPlayerStart()
        {
            InitializeSwitchButton();
            UisInitializationAccordingToVrMode();
            m_isInitialized = true;
        }

        protected virtual void UisInitializationAccordingToVrMode()
        {
            bool isVrMode = InputManager.IsVRMode();

            // The hide-extra-info toggle row is shown only in VR.
            m_undisplayExtraInfoToggle.transform.parent.gameObject.SetActive(isVrMode);

            InitializeHapticsAmplitudeUIs(isVrMode);

            if (!isVrMode)
            {
                InitializePressureUIs(false);
            }
            else
            {
                // The toggle is on when the GUI is hidden, hence the negation;
                // SetIsOnWithoutNotify does not fire onValueChanged.
                m_undisplayExtraInfoToggle.SetIsOnWithoutNotify(!GlobalManager.Instance.ConfigManager.IsGuiDisplayed);
            }
        }

        /// <summary>
        /// Flips ConfigManager.IsGuiDisplayed; calls arriving before initialization are ignored.
        /// </summary>
        public void DisplayOrHideGui()
        {
            if (!m_isInitialized)
            {
                return;
            }

            GlobalManager.Instance.ConfigManager.IsGuiDisplayed =
                !GlobalManager.Instance.ConfigManager.IsGuiDisplayed;
        }
        #endregion XR Settings

        #region Controls
        public void DestroyAllInstantiatedTools()
        {
            // Tools are cleared only in VR; on desktop the call does nothing.
            if (!InputManager.IsVRMode())
            {
                return;
            }
            
            ToolBehaviour.DestroyAllExistingTools();
        }

        /// <summary>
        /// Removes only items the local user created, skipping miniature annotations, and passes
        /// false to each removal; the session is saved once after every type has been processed.
        /// FindObjectsOfType only returns active objects, so inactive ones are left alone.
        /// </summary>
        public void DestroyAllExistingAnnotationsAndMeasures()
        {
            foreach (AnnotationWithOptionalTextBehaviour annot in FindObjectsOfType<AnnotationWithOptionalTextBehaviour>())
            {
                if (!annot.IsMiniature && annot.m_defaultSelectionable.SerializableBehaviour.WasCreatedByMe)
                {
                    annot.DestroyAndRemoveFromSessionManager(false);
                }
            }
            foreach (AnnotationAudioBehavior annot in FindObjectsOfType<AnnotationAudioBehavior>())
            {
                if (!annot.m_isMiniature && annot.m_defaultSelectionnable.SerializableBehaviour.WasCreatedByMe)
                {
                    annot.DestroyAndRemoveFromSessionManager(false);
                }
            }
            
            foreach (LineDrawer measure in FindObjectsOfType<LineDrawer>())
            {
                if (measure.SerializableBehaviour.WasCreatedByMe)
                {
                    measure.m_line.DestroyAndRemoveFromSessionManager(false);
                }
            }
            
            GlobalManager.Instance.SessionManager.SaveAsCurrentSession();
        }

        public void DisplayControllerTooltips()
        {
            if (!InputManager.IsVRMode() || !m_tooltipsButtonText)
            {
                return;
            }

            // The return value is treated as the new tooltip state: green when shown, white when
            // hidden.
            bool tooltipsActive = InputManager.Instance.SetTootips();

            m_tooltipsButtonText.color = tooltipsActive ? Color.green : Color.white;

            // When tooltips are switched off, any action buttons of a child ActionHelper are
            // deactivated as well.
            if (tooltipsActive)
            {
                return;
            }

            ActionHelper actionHelper = GetComponentInChildren<ActionHelper>();
            if (actionHelper)
            {
                actionHelper.DeactivateAllActionButtons();
            }
        }

        /// <summary>
        /// Does nothing when there is no UserManager; otherwise switches location and refreshes the
        /// label at once rather than waiting for AppState.OnChange.
        /// </summary>
        public void TeleportToProjectOrToHomeViSu()
        {
            UserManager userManager = GlobalManager.Instance.UserManager;
            if (!userManager)
            {
                return;
            }

            userManager.SwitchBetweenWhiteRoomAndPointCloud();
            UpdateUserHelpTeleportText();
        }

        /// <summary>
        /// Outside the white room the button offers the way home, inside it offers the project;
        /// both the visible text and the LocalizeStringEvent key are updated so later locale
        /// changes keep the right entry. A LocalizeStringEvent must be present on the label's
        /// GameObject.
        /// </summary>
        private void UpdateUserHelpTeleportText()
        {
            if (!m_teleportBackAndForthText)
            {
                return;
            }

            if (AppState.GetApplicationMode() != AppState.PossibleStates.WHITE_ROOM)
            {
                m_teleportBackAndForthText.text = LocalizationUtil.GetLocalizedString("AssistanceUI", "Retour Accueil");
                m_teleportBackAndForthText.gameObject.GetComponent<LocalizeStringEvent>().StringReference
                    = new LocalizedString("AssistanceUI", "Retour Accueil");
                m_teleportBackAndForthText.gameObject.GetComponent<LocalizeStringEvent>().RefreshString();
            }
            else
            {
                m_teleportBackAndForthText.text = LocalizationUtil.GetLocalizedString("AssistanceUI", "Téléportation Projet");
                m_teleportBackAndForthText.gameObject.GetComponent<LocalizeStringEvent>().StringReference
                    = new LocalizedString("AssistanceUI", "Téléportation Projet");
                m_teleportBackAndForthText.gameObject.GetComponent<LocalizeStringEvent>().RefreshString();
            }
        }

        /// <summary>
        /// Applies m_titlesColor to each label listed in m_titlesWithColorChanges.
        /// </summary>
        private void RebuildGraphics()
        {
            foreach (var title in m_titlesWithColorChanges)
            {
                title.color = m_titlesColor;
            }
        }

        /// <summary>
        /// Only Valve Index controllers use the pressure sensor; for any other VR controller the
        /// toggle is forced off, which fires its onValueChanged event.
        /// </summary>
        public void UpdatePressureSensorUse()
        {
            if (!InputManager.IsVRMode())
            {
                return;
            }

            if (InputManager.Instance.ControllerType == InputManager.VrControllerType.ValveIndex)
            {
                InputManager.Instance.UpdatePressureSensorUse(!m_usePressureSensorToggle || m_usePressureSensorToggle.isOn, m_toleranceSlider.value);
                
            }
            else if(m_usePressureSensorToggle)
            {
                m_usePressureSensorToggle.isOn = false;
            }
        }

        /// <summary>
        /// Updates the tolerance label, truncated to four characters like the speed labels, and
        /// resends the sensor state with the new tolerance.
        /// </summary>
        public void UpdatePressureTolerance()
        {
            string toleranceText = m_toleranceSlider.value.ToString(CultureInfo.InvariantCulture);
            toleranceText = toleranceText.Substring(0, Math.Min(toleranceText.Length, 4));
            m_toleranceText.SetText(toleranceText);
            
            UpdatePressureSensorUse();
        }

        /// <summary>
        /// With false, the tolerance slider and toggle get the slider's disabled colour, become
        /// non-interactable and the toggle is turned off; with true, the toggle is turned on and
        /// the state is sent to InputManager.
        /// </summary>
        public void InitializePressureUIs(bool canBeUsed)
        {
            if (!canBeUsed)
            {
                m_toleranceSlider.targetGraphic.color = m_toleranceSlider.colors.disabledColor;
                m_toleranceSlider.interactable = false;

                if (m_usePressureSensorToggle)
                {
                    m_usePressureSensorToggle.targetGraphic.color = m_toleranceSlider.colors.disabledColor;
                    m_usePressureSensorToggle.interactable = false;
                    m_usePressureSensorToggle.isOn = false;
                }
            }
            else
            {
                if (m_usePressureSensorToggle)
                {
                    m_usePressureSensorToggle.isOn = true;
                }

                InputManager.Instance.UpdatePressureSensorUse(!m_usePressureSensorToggle || m_usePressureSensorToggle.isOn, m_toleranceSlider.value);
            }
        }

        #region Haptics
        /// <summary>
        /// Skipped when the vibration slider is missing or its component is disabled, leaving the
        /// default amplitude.
        /// </summary>
        protected void InitializeHapticsAmplitude()
        {
            if (m_vibrationSlider == null || !m_vibrationSlider.enabled)
            {
                return;
            }

            UpdateHapticsAmplitude();
        }
        
        /// <summary>
        /// On desktop the vibration slider is greyed out with the tolerance slider's disabled
        /// colour and made non-interactable; in VR nothing changes.
        /// </summary>
        protected void InitializeHapticsAmplitudeUIs(bool isVr)
        {
            if (isVr || !m_vibrationSlider)
            {
                return;
            }
            
            m_vibrationSlider.targetGraphic.color = m_toleranceSlider.colors.disabledColor;
            m_vibrationSlider.interactable = false;
        }
        
        public void UpdateHapticsAmplitude()
        {
            float vibrationValue = m_vibrationSlider.value;

            // The slider is linear, but the stored amplitude follows
            // ReturnUnLinearHapticsAmplitudeBasedOnLinearValueFromSlider.
            HandInteractionHapticsAmplitude =
                ReturnUnLinearHapticsAmplitudeBasedOnLinearValueFromSlider(vibrationValue);

            string text = vibrationValue.ToString(CultureInfo.InvariantCulture);
            text = text.Substring(0, Math.Min(text.Length, 4));
            m_vibrationValueText.SetText(text);
        }
        #endregion

        public void SwitchDesktopVr()
        {
            // The license-based XR switch runs as a coroutine started through GlobalManager.
            GlobalManager.StartChildCoroutine(m_userManager.InitializeXrBasedOnLicense());
        }

        private void UpdateLocalizationSwitchVrDesktop()
        {
            LocalizationUtil.SwitchDesktopVrTextsON(VSPlayer.Instance.IsVRMode(), m_switchDesktopVrText);
        }

        /// <summary>
        /// Called after each VR/desktop switch: the toggle follows the new mode and the image for
        /// the current controller type is shown, with Valve Index and unknown types sharing a
        /// branch. ShowControllerUserCmd then sets all five images again from
        /// m_userCommandsToggleIsClicked, so its result is what remains visible.
        /// </summary>
        private void OnUserCommandsImgChange()
        {
            bool isVr = InputManager.IsVRMode();
            m_userCommandsToggle.isOn = isVr;

            switch (InputManager.Instance.ControllerType)
            {
                case InputManager.VrControllerType.Quest:
                    if (m_userCommandsImgVRGo)
                    {
                        m_userCommandsImgVRGo.SetActive(isVr);
                    }
                    break;
                case InputManager.VrControllerType.VivePro:
                    if (m_userCommandsImgVRViveProGo)
                    {
                        m_userCommandsImgVRViveProGo.SetActive(isVr);
                    }
                    break;
                case InputManager.VrControllerType.PowerWall:
                    if (m_userCommandsImgPowerWallGo)
                    {
                        m_userCommandsImgPowerWallGo.SetActive(isVr);
                    }
                    break;
                case InputManager.VrControllerType.ValveIndex:
                default:
                    if (m_userCommandsImgVRValveIndexGo)
                    {
                        m_userCommandsImgVRValveIndexGo.SetActive(isVr);
                    }
                    break;
            }

            if (m_userCommandsImgDesktopGo)
            {
                m_userCommandsImgDesktopGo.SetActive(!isVr);
            }
            ShowControllerUserCmd();
        }

        /// <summary>
        /// Flips the remembered choice between controller and desktop images and redraws them.
        /// </summary>
        public void OnClickToggle()
        {
            m_userCommandsToggleIsClicked = !m_userCommandsToggleIsClicked;
            ShowControllerUserCmd();
        }
        
        /// <summary>
        /// Updates user commands toggle + user commands image according to desktop or VR mode.
        /// </summary>
        public void RefreshUserCommandsImage()
        {
            m_userCommandsToggle.isOn = VSPlayer.Instance.IsVRMode();
            ShowControllerUserCmd();
        }
        
        /// <summary>
        /// With the flag set, exactly one controller image is active, and Quest and any unlisted
        /// controller use the generic VR image; with the flag cleared only the desktop image is
        /// active.
        /// </summary>
        private void ShowControllerUserCmd()
        {
            if (m_userCommandsToggleIsClicked)
            {
                switch (InputManager.Instance.ControllerType)
                {
                    case InputManager.VrControllerType.ValveIndex:
                        m_userCommandsImgVRValveIndexGo.SetActive(true);
                        m_userCommandsImgVRViveProGo.SetActive(false);
                        m_userCommandsImgVRGo.SetActive(false);
                        m_userCommandsImgDesktopGo.SetActive(false);
                        m_userCommandsImgPowerWallGo.SetActive(false);
                        break;
                    case InputManager.VrControllerType.VivePro:
                        m_userCommandsImgVRValveIndexGo.SetActive(false);
                        m_userCommandsImgVRViveProGo.SetActive(true);
                        m_userCommandsImgVRGo.SetActive(false);
                        m_userCommandsImgDesktopGo.SetActive(false);
                        m_userCommandsImgPowerWallGo.SetActive(false);
                        break;
                    case InputManager.VrControllerType.PowerWall:
                        m_userCommandsImgVRValveIndexGo.SetActive(false);
                        m_userCommandsImgVRViveProGo.SetActive(false);
                        m_userCommandsImgVRGo.SetActive(false);
                        m_userCommandsImgDesktopGo.SetActive(false);
                        m_userCommandsImgPowerWallGo.SetActive(true);
                        break;
                    default:
                        m_userCommandsImgVRValveIndexGo.SetActive(false);
                        m_userCommandsImgVRGo.SetActive(true);
                        m_userCommandsImgVRViveProGo.SetActive(false);
                        m_userCommandsImgDesktopGo.SetActive(false);
                        m_userCommandsImgPowerWallGo.SetActive(false);
                        break;
                }
            }
            else
            {
                m_userCommandsImgVRValveIndexGo.SetActive(false);
                m_userCommandsImgVRGo.SetActive(false);
                m_userCommandsImgVRViveProGo.SetActive(false);
                m_userCommandsImgDesktopGo.SetActive(true);
                m_userCommandsImgPowerWallGo.SetActive(false);
            }
        }

        private float ReturnUnLinearHapticsAmplitudeBasedOnLinearValueFromSlider(float inValue)
        {
            // ln(1 + v² + max(0, v − 0.5)) grows slowly at low settings and faster above 0.5: v =
            // 0 gives 0, v = 0.5 gives ln 1.25 ≈ 0.223, v = 1 gives ln 2.5 ≈ 0.916.
            return Mathf.Log(1.0f + Mathf.Pow(inValue, 2.0f) + Mathf.Max(0, inValue - 0.5f));
 
        }
        /// <summary>
        /// On desktop only the label is set and the button's interactable state is left as it is.
        /// In VR, switching to desktop is allowed when no license manager exists or its DesktopFlag
        /// is set.
        /// </summary>
        private void InitializeSwitchButton()
        {
            if (!VSPlayer.Instance.IsVRMode())
            {
                LocalizationUtil.SwitchDesktopVrTextsON(false, m_switchDesktopVrText);
                return;
            }
            LicenseGlobalManager licenseGlobalManager = LicenseGlobalManager.Instance;

            bool canSwitchToDesktop = !licenseGlobalManager ||
                     (licenseGlobalManager && licenseGlobalManager.FeaturesManager.DesktopFlag);
            m_switchDesktopVrButton.interactable = canSwitchToDesktop;
            LocalizationUtil.SwitchDesktopVrTextsON(true, m_switchDesktopVrText);
        }

        /// <summary>
        /// The stored position is converted back to XYZ and each coordinate is truncated toward
        /// zero, so 3.9 shows "3" and -2.7 shows "-2"; while locked the fields are left as typed.
        /// </summary>
        private void UpdatePositionInputFields()
        {
            ConfigurationManager configManager = GlobalManager.Instance.ConfigManager;
            Vector3 userPosition = configManager.ChangeToXYZCoordinateSystem(configManager.PlayerPosition);
            if (m_isPositionInputFieldsUpdateLocked)
            {
                return;
            }

            m_xPosInputField.text = ((int)userPosition.x).ToString();
            m_yPosInputField.text = ((int)userPosition.y).ToString();
            m_zPosInputField.text = ((int)userPosition.z).ToString();
        }
        
        /// <summary>
        /// Ends the lock started by LockPositionInputFields: save disabled and white, undo hidden.
        /// </summary>
        public void UnlockPositionInputFields()
        {
            m_isPositionInputFieldsUpdateLocked = false;
            m_savePosInputFieldLockButton.interactable = false;
            m_savePosInputFieldLockButton.image.color = Color.white;
            m_undoPosInputFieldLockButton.gameObject.SetActive(false);
        }

        public void ChangeRealisticCameraMotion()
        {
            VSPlayer.Instance.DesktopFallbackController.ForceRealisticCameraMotion = m_realisticMotionToggle.isOn;
        }

        /// <summary>
        /// While locked, Update stops overwriting the fields; ApplyPositionUtilisateur or
        /// UnlockPositionInputFields ends the lock.
        /// </summary>
        public void LockPositionInputFields()
        {
            m_isPositionInputFieldsUpdateLocked = true;
            m_savePosInputFieldLockButton.interactable = true;
            m_savePosInputFieldLockButton.image.color = Color.green;
            m_undoPosInputFieldLockButton.gameObject.SetActive(true);
        }
        #endregion Controls

        #region Settings

        protected virtual void Update()
        {
            // Polls every frame because the player position can change without any event this menu
            // listens to.
            UpdatePositionInputFields();
        }

        /// <summary>
        /// Each call flips between a full-screen menu fitted to this object's rect and the normal
        /// size and parent captured in Awake.
        /// </summary>
        public void ChangeScreenSize()
        {
            m_isFullScreen = !m_isFullScreen;

            RectTransform rectTransform = m_menuWithTabsGenerator.GetMenuRectTransform();

            if (m_isFullScreen)
            {
                // Full screen keeps the normal aspect ratio, so m_fixedSizeVector.y must be
                // non-zero.
                float menuAspectRatio = m_fixedSizeVector.x / m_fixedSizeVector.y;
                rectTransform.anchoredPosition = Vector2.zero;
                Vector2 controlAreaSize = GetComponent<RectTransform>().rect.size;
                float controlAreaSizeWidth = controlAreaSize.x;
                float controlAreaSizeHeight = controlAreaSize.y;
                // Fits the menu inside the area: with a 800×600 menu (ratio 1.333) in a 1920×1080
                // area (ratio 1.778) the width becomes 1080 × 1.333 = 1440 and the height stays
                // 1080; in a 1000×1000 area the height becomes 1000 / 1.333 = 750.
                if (controlAreaSizeWidth / controlAreaSizeHeight > menuAspectRatio)
                {
                    controlAreaSizeWidth = controlAreaSizeHeight * menuAspectRatio;
                }
                else
                {
                    controlAreaSizeHeight = controlAreaSizeWidth / menuAspectRatio;
                }
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, controlAreaSizeWidth);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, controlAreaSizeHeight);
                m_fullScreenButtonImage.sprite = m_returnToNormalSprite;
                // Assigning transform.parent keeps the world position, and the normal control area
                // and panel are hidden while full screen.
                rectTransform.transform.parent = m_anchorGo.transform;
                m_controlAreaGo.gameObject.SetActive(false);
                m_controlPanel.gameObject.SetActive(false);
            }
            else
            {
                // The control area is reactivated before the menu is moved back under it, then the
                // stored position and size are restored.
                m_controlAreaGo.gameObject.SetActive(true);
                rectTransform.transform.parent = m_controlAreaGo.transform;
                rectTransform.anchoredPosition = m_fixedAnchoredPosition;
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (m_fixedSizeVector.x));
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_fixedSizeVector.y);
                m_fullScreenButtonImage.sprite = m_goToFullScreenSprite;
                m_controlPanel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Pushes the toggle state to the display manager; the Set* counterpart below pulls it back
        /// when the display manager changes.
        /// </summary>
        public void ToggleCloudPoint()
        {
            if (!m_displayManager || !m_pointCloudDisplayToggle)
            {
                Debug.LogError(
                    "No Display Manager in Configuration Menu. Or the reference to the point cloud display toggle is gone.");
                return;
            }

            m_displayManager.SetPointCloudVisibility(m_pointCloudDisplayToggle.isOn);
        }

        /// <summary>
        /// Listener for OnPointCloudChanged; it also requires the display manager to be initialized
        /// before reading its flag.
        /// </summary>
        protected void SetPointCloudVisibility()
        {
            if (!m_displayManager || !m_displayManager.Initialized || !m_pointCloudDisplayToggle)
            {
                Debug.LogError("Reference Error");
                return;
            }

            m_pointCloudDisplayToggle.isOn = m_displayManager.PointCloudVisibility;
        }

        public void Toggle3DProject()
        {
            if (!m_displayManager || !m_maquette3DDisplayToggle)
            {
                Debug.LogError(
                    "No Display Manager in Configuration Menu. Or the reference to the point cloud display toggle is gone.");
                return;
            }

            m_displayManager.Set3dVisibility(m_maquette3DDisplayToggle.isOn);
        }

        /// <summary>
        /// Listener for OnModelsVisibilityChanged, mirroring the manager's model visibility into
        /// the toggle.
        /// </summary>
        protected void SetModelVisibility()
        {
            if (!m_displayManager || !m_displayManager.Initialized || !m_maquette3DDisplayToggle)
            {
                Debug.LogError("Reference Error");
                return;
            }

            m_maquette3DDisplayToggle.isOn = m_displayManager.ModelsVisibility;
        }

        public void ToggleStationDisplay()
        {
            if (!m_displayManager || !m_stationDisplayToggle)
            {
                Debug.LogError(
                    "No Display Manager in Configuration Menu. Or the reference to the point cloud display toggle is gone.");
                return;
            }

            m_displayManager.SetUhdVisibility(m_stationDisplayToggle.isOn);
        }

        /// <summary>
        /// Listener for OnPanoVisibilityChanged, mirroring panoramic visibility into the station
        /// toggle.
        /// </summary>
        protected void SetStationVisibility()
        {
            if (!m_displayManager || !m_displayManager.Initialized || !m_stationDisplayToggle)
            {
                Debug.LogError("Reference Error");
                return;
            }

            m_stationDisplayToggle.isOn = m_displayManager.PanoramicVisibility;
        }

        /// <summary>
        /// Shows the current visibility by its enum value, matching the option order built in
        /// FillDropdowns; setting value fires onValueChanged.
        /// </summary>
        public void SetWorldDisplay()
        {
            if (!m_userManager || !m_userManager.Initialized || !m_worldDisplayDropdown)
            {
                Debug.LogError("Reference Error");
                return;
            }
            
            m_worldDisplayDropdown.value = (int)m_userManager.CurrentVisibility;
        }
        

        /// <summary>
        /// Points the caption's localized string at the key named after the selected visibility so
        /// the caption follows locale changes.
        /// </summary>
        public void OnWorldDisplayValueChanged()
        {
            if (!m_worldDisplayStringEvent || !m_worldDisplayDropdown)
            {
                Debug.LogError("Reference Error");
                return;
            }
            
            m_worldDisplayStringEvent.StringReference.SetReference("ConfigurationIHM", ((UserManager.Visibility)m_worldDisplayDropdown.value).ToString());
            m_worldDisplayStringEvent.StringReference.RefreshString();
        }
        
        public void ToggleWorldDisplay()
        {
            if (!m_userManager || !m_userManager.Initialized || !m_worldDisplayDropdown)
            {
                Debug.LogError("Reference Error");
                return;
            }

            var selectedValue = m_worldDisplayDropdown.value;
            // Indexes 0 to 4 map to the listed visibilities; any higher index is cast directly to
            // UserManager.Visibility.
            switch (selectedValue)
            {
                case 0 :
                    m_userManager.CurrentVisibility = UserManager.Visibility.VisibleOnly;
                    break;
                case 1 :
                    m_userManager.CurrentVisibility = UserManager.Visibility.HiddenOnly;
                    break;
                case 2 :
                    m_userManager.CurrentVisibility = UserManager.Visibility.Both;
                    break;
                case 3 :
                    m_userManager.CurrentVisibility = UserManager.Visibility.Collision;
                    break;
                case 4 :
                    m_userManager.CurrentVisibility = UserManager.Visibility.Gravity;
                    break;
                default:
                    m_userManager.CurrentVisibility = (UserManager.Visibility)selectedValue;
                    break;
            }
        }

        /// <summary>
        /// Listener for OnInteractionModeChanged, selecting the option whose index equals the
        /// current mode's value.
        /// </summary>
        public void SetInteractionMode()
        {
            if (!m_userManager || !m_userManager.Initialized || !m_interactionDropdown)
            {
                DebugUtil.Log(LogType.Error, "Reference Error", null);
                return;
            }

            m_interactionDropdown.value = (int)m_userManager.CurrentInteractionMode;
        }
        
        /// <summary>
        /// Same caption handling as the world display, keyed by the selected interaction mode's
        /// name.
        /// </summary>
        public void OnInteractionModeValueChanged()
        {
            if (!m_interactionStringEvent || !m_interactionDropdown)
            {
                Debug.LogError("Reference Error");
                return;
            }
            
            m_interactionStringEvent.StringReference.SetReference("ConfigurationIHM", ((UserManager.InteractionMode)m_interactionDropdown.value).ToString());
            m_interactionStringEvent.StringReference.RefreshString();
        }
        
        public void ToggleInteractionMode()
        {
            if (!m_userManager || !m_userManager.Initialized || !m_interactionDropdown)
            {
                Debug.LogError("Reference Error");
                return;
            }

            // Indexes 0 to 2 map to the three modes; any other index leaves the current mode
            // unchanged.
            switch (m_interactionDropdown.value)
            {
                case 0:
                    m_userManager.CurrentInteractionMode = UserManager.InteractionMode.Normal;
                    break;
                case 1:
                    m_userManager.CurrentInteractionMode = UserManager.InteractionMode.Hover;
                    break;
                case 2:
                    m_userManager.CurrentInteractionMode = UserManager.InteractionMode.Manipulation;
                    break;
            }
        }

        /// <summary>
        /// Only updates the caption's localized key; the locale itself is switched by
        /// ApplyLocaleOption.
        /// </summary>
        public void ChangeLocale()
        {
            if (!m_localizeStringEvent || !m_localeOptionDropDown)
            {
                Debug.LogError("Reference Error");
                return;
            }

            var label = (Language)m_localeOptionDropDown.value;
            m_localizeStringEvent.StringReference.SetReference("ConfigurationIHM", label.ToString());
            m_localizeStringEvent.StringReference.RefreshString();
        }

        public void ToggleBlurDisplay()
        {
            if (!m_userManager || !m_blurToggle)
            {
                Debug.LogError(
                    "No Display Manager in Configuration Menu. Or the reference to blur toggle is gone.");
                return;
            }

            // Sends the blur state to the profile captured in Start; SetBlurDisplay brings later
            // profile changes back into the toggle.
            m_postProcessingProfile.DisplayBlur(m_blurToggle.isOn);
        }

        private void SetBlurDisplay()
        {
            if (!m_userManager || !m_blurToggle)
            {
                Debug.LogError("Reference Error");
                return;
            }

            m_blurToggle.isOn = m_postProcessingProfile.GetBlurDisplay();
        }

        public void OnQualityIndexValueChanged()
        {
            if (!m_qualityIndexStringEvent || !m_qualityIndexDropDown)
            {
                Debug.LogError("Reference Error");
                return;
            }

            // The dropdown index is cast to QualityIndexValuesOrder and its name used as the
            // caption key.
            var label = (QualityIndexValuesOrder)m_qualityIndexDropDown.value;
            m_qualityIndexStringEvent.StringReference.SetReference("ConfigurationIHM", label.ToString());
            m_qualityIndexStringEvent.StringReference.RefreshString();
        }

        public void OnNavigationModeValueChanged()
        {
            if (!m_navModeStringEvent || !m_navModeDropDown)
            {
                Debug.LogError("Reference Error");
                return;
            }

            // The dropdown index selects the navigation key from the same list FillDropdowns used,
            // so both keep the same order.
            var label = m_navigationModeOptions.navMode[m_navModeDropDown.value];
            m_navModeStringEvent.StringReference.SetReference("ConfigurationIHM", label);
            m_navModeStringEvent.StringReference.RefreshString();
        }
        
        public void ToggleAutoGrabChanged()
        {
            if (!m_userManager || !m_autoGrabToggle)
            {
                Debug.LogError("Reference Error");
                return;
            }
            
            // Pushes the auto grab choice into UserManager; SetAutoGrabValue reads it back when
            // OnAutoGrabToggleChanged fires.
            m_userManager.IsUsingAttachOnClick = m_autoGrabToggle.isOn;
        }
        
        /// <summary>
        /// Silently does nothing when the toggle or UserManager is missing.
        /// </summary>
        protected void SetAutoGrabValue()
        {
            if (m_autoGrabToggle && m_userManager)
            {
                m_autoGrabToggle.isOn = m_userManager.IsUsingAttachOnClick;
            }
        }

        public void OnNavigationHandValueChanged()
        {
            if (!m_navHandStringEvent || !m_navHandDropDown)
            {
                Debug.LogError("Reference Error");
                return;
            }

            // The hand index is cast to HandType and its name used as the caption key.
            var label = (HandType)m_navHandDropDown.value;
            m_navHandStringEvent.StringReference.SetReference("ConfigurationIHM", label.ToString());
            m_navHandStringEvent.StringReference.RefreshString();
        }
        #endregion Settings

        #region Tools

        public void ReloadPointCloud()
        {
            GlobalManager.Instance.ReloadPointCloud();
        }
        #endregion Tools

        #region PointCloudMenu
        public void ChangePlayerLightsOptimization(int value)
        {
            // The dropdown index is cast directly to the light optimization enum, so option order
            // must follow that enum.
            var optimization = (WorldLightingOptimizator.LightOptimizationInput)value;
            GlobalManager.Instance.LightingOptimizator.SwitchLightOptimization(optimization);
        }

        public void ChangePlayerLodOptimization(int value)
        {
            // Same cast for LOD; Awake initializes the LOD dropdown with the reverse cast.
            var optimization = (WorldLightingOptimizator.LodOptimizationInput)value;
            GlobalManager.Instance.LightingOptimizator.SwitchLodOptimization(optimization);
        }

        private void OnFpsUpdate(float value)
        {
            // Two decimals with the invariant culture: 59.876 shows "FPS : 59.88".
            m_fpsText.SetText("FPS : " + value.ToString("F2", CultureInfo.InvariantCulture));
        }
        #endregion Point Cloud Menu
        #region Powerwall

        /// <summary>
        /// Switch from Desktop to VR for PowerWall then back to desktop.
        /// Call to this method changes PowerWall mode from ON to OFF or OFF to ON
        /// </summary>
        /// <returns> an enumerator </returns>
        public IEnumerator CoroutineSwitchDesktopVRPowerWall()
        {
            // Each call toggles between VR and desktop; the one-second wait (scaled time) lets the
            // switch settle before the mode is checked.
            VSPlayer vsPlayer = VSPlayer.Instance;

            // Switch To VR Mode
            vsPlayer.SwitchBetweenVrAndDesktop();
            yield return new WaitForSeconds(1.0f);

            // Check if PowerWall mode was ON or OFF
            if (vsPlayer.IsVRMode())
            {
                // Landing in VR turns PowerWall mode on and reinitializes SteamVR before the hands
                // and streaming are set up.
                InputManager.SetPowerWallMode(true);
                SteamVR.Initialize(true);

                // Both hands must be VSHand instances; the as-cast yields null otherwise and the
                // next lines would throw.
                VSHand handLeft = vsPlayer.leftHand as VSHand;
                VSHand handRight = vsPlayer.rightHand as VSHand;

                // Horizontal navigation is stored for the left-hand setting and copied to both
                // hands' navigation holders.
                GlobalManager.Instance.ConfigManager.NavigationMode = MoveManager.MovementMode.HorizontalNavigation;
                handLeft.NavigationHolder.SelectedNavMode = GlobalManager.Instance.ConfigManager.NavigationMode;
                handRight.NavigationHolder.SelectedNavMode = GlobalManager.Instance.ConfigManager.NavigationMode;

                GlobalManager.Instance.PowerWallManager.AddPowerWallScriptsToVRCamera();
                GlobalManager.Instance.PowerWallManager.TurnOnPowerWallStreaming();
                InputManager.Instance?.SetVrControllerType("powerwall");

                // The ordinary desktop/VR switch button is disabled and hidden while PowerWall
                // runs.
                m_switchDesktopVrButton.interactable = false;
                m_switchDesktopVrButton.gameObject.SetActive(false);
            }
            
            // On the return to desktop only the event and label update happen here; the shutdown
            // itself runs through TryExitPowerWallMode, subscribed to OnAfterSwitchingToDesktop in
            // Start.
            ActionOnPowerWallButtonClicked?.Invoke();
            RefreshTextButtonPowerWall();
        }

        /// <summary>
        /// Call CoroutineSwitchDesktopVRPowerWall to switch mode for PowerWall
        /// </summary>
        public void SwitchDesktopVrPowerWall()
        {
            // Wraps the coroutine so it can be bound to a UI button.
            GlobalManager.StartChildCoroutine(CoroutineSwitchDesktopVRPowerWall());
        }

        /// <summary>
        /// Update green / red text for PowerWall mode ON and OFF
        /// </summary>
        private void RefreshTextButtonPowerWall()
        {
            if (!m_textButtonPowerWall)
            {
                Debug.LogError("[ConfigurationMenu] Cannot change text button power wall because it is not referenced");
                return;
            }

            // The label reflects InputManager's PowerWall flag, not the state of the last button
            // press.
            if (InputManager.IsPowerWallMode())
            {
                m_textButtonPowerWall.text = "PowerWall : ON";
                m_textButtonPowerWall.color = Color.green;
            }
            else
            {
                m_textButtonPowerWall.text = "PowerWall : OFF";
                m_textButtonPowerWall.color = Color.red;
            }
        }

        /// <summary>
        /// Turn off PowerWall and exit PowerWall mode properly.
        /// </summary>
        public void TryExitPowerWallMode()
        {
            try
            {
                // Streaming is stopped only if PowerWall mode is on; any exception is logged and
                // not rethrown, and the label is refreshed unless the exception came first.
                if (InputManager.IsPowerWallMode())
                {
                    InputManager.SetPowerWallMode(false);
                    GlobalManager.Instance.PowerWallManager.StopPowerWall();
                }
                RefreshTextButtonPowerWall();
            }
            catch (Exception e)
            {
                Debug.LogError("[PowerWall] Trying to exit : " + e);
            }
        }

        private void UnblockPowerWallMenu()
        {
            // Listener for ActionPowerWallManagerIsInitialized; it only enables the tab button.
            m_PowerWallTabButton.interactable = true;
        }

        public void PowerWallToggleSwapEye(bool isOnValue)
        {
            GlobalManager.Instance.PowerWallManager.ChangeSwapEyesOrder(isOnValue);
        }

        public void PowerWallSliderUserIPD(float sliderValue)
        {
            // The "0.00" format uses the current culture, so the decimal separator follows the
            // system settings.
            m_textUserIPDValue.text = sliderValue.ToString("0.00");
            GlobalManager.Instance.PowerWallManager.ChangeUserIPD(sliderValue);
        }

        public void PowerWallSliderVirtualIPD(float sliderValue)
        {
            // Virtual IPD is shown as a whole number and passed on unchanged.
            m_textVirtualIPDValue.text = sliderValue.ToString("0");
            GlobalManager.Instance.PowerWallManager.ChangeVirtualIPD(sliderValue);
        }

        public void PowerWallSliderVerticalRotationSpeed(float sliderValue)
        {
            m_textVerticalRotationSpeedValue.text = sliderValue.ToString("0");
            GlobalManager.Instance.PowerWallManager.ChangeVerticalRotationSpeed(sliderValue);
        }

        public void PowerWallSliderHorizontalRotationSpeed(float sliderValue)
        {
            m_textHorizontalRotationSpeedValue.text = sliderValue.ToString("0");
            GlobalManager.Instance.PowerWallManager.ChangeHorizontalRotationSpeed(sliderValue);
        }

        public void PowerWallSliderPaletteDistance(float sliderValue)
        {
            // The slider works in centimetres and the manager receives metres: 35 shows "35 cm"
            // and sends 0.35.
            m_textPaletteDistanceValue.text = sliderValue.ToString("0") + " cm";
            GlobalManager.Instance.PowerWallManager.ChangePaletteDistance(sliderValue / 100f);
        }

        public void PowerWallSliderMontreDistance(float sliderValue)
        {
            // Same centimetre-to-metre conversion as the palette distance.
            m_textMontreDistanceValue.text = sliderValue.ToString("0") + " cm";
            GlobalManager.Instance.PowerWallManager.ChangeMontreDistance(sliderValue / 100f);
        }

        public void PowerWallSliderFingerSizeMultiplier(float sliderValue)
        {
            // The slider is a percentage and the manager receives a factor: 150 shows "150 %" and
            // sends 1.5.
            m_textFingerSizeMultiplierValue.text = sliderValue.ToString("0") + " %";
            GlobalManager.Instance.PowerWallManager.ChangeFingerSizeMultiplierMontreDistance(sliderValue / 100f);
        }

        public void UpdateMaxCollisionNumber(float value)
        {
            // Mathf.RoundToInt rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            MAX_NUMBER_COLLISIONS_BEFORE_DETACHED = Mathf.RoundToInt(value);
            m_collisionValueText.text = MAX_NUMBER_COLLISIONS_BEFORE_DETACHED.ToString();
        }

        public void PowerWallSliderTabletsSizeMultiplier(float sliderValue)
        {
            // Percentage converted to a factor as for the finger size.
            m_textTabletsSizeMultiplierValue.text = sliderValue.ToString("0") + " %";
            GlobalManager.Instance.PowerWallManager.ChangeTabletsSizeMultiplierMontreDistance(sliderValue / 100f);
        }

        public void PowerWallSliderFileBrowserDoubleClickDeltaTime(float sliderValue)
        {
            // The double-click delta is passed unchanged and shown with two decimals in the
            // current culture.
            m_textFileBrowserDoubleClickDeltaTimeValue.text = sliderValue.ToString("0.00");
            GlobalManager.Instance.PowerWallManager.ChangeFileBrowserDoubleClickDeltaTime(sliderValue);
        }
        #endregion

        public void ToggleGlobalLights(bool isOn)
        {
            // Pushes the toggle state to the lighting optimizer; UpdateGlobalLightToggle receives
            // its changes back.
            GlobalManager.Instance.LightingOptimizator.ToggleGlobalLights(isOn);
        }

        private void UpdateGlobalLightToggle(bool newValue)
        {
            // Listener for OnGlobalLightUpdated subscribed in Awake; setting isOn fires the
            // toggle's onValueChanged event.
            m_globalLightToggle.isOn = newValue;
        }
    }
}
