/*
 * Drives a menu bar with buttons that open one of four target panels (quit prompt, info,
 * configuration, formation-pilote) under a shared parent object, a pair of desktop/VR switch
 * buttons, and a connection icon. Start wires button clicks and manager or static events to
 * private handlers, and OnDestroy removes the same handlers. Only one panel is shown at a time:
 * opening one activates the shared parent, calls HideAll, then activates its own target, while
 * closing it deactivates both. The switch buttons' visibility follows the player's mode, their
 * interactability follows the desktop license flag, and the XR mode to return to is recorded just
 * before each switch to desktop.
 */
using UnityEngine;
using UnityEngine.UI;
using Script;
using Script.CONFIGURATION;
using Script.General.Managers;
using Script.Licensing.Cryptlex;

public class IHMMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject m_parametersAndInfoMainObject;

    [SerializeField]
    private Button m_applicationQuitButton = null;
    [SerializeField]
    private GameObject m_applicationQuitTarget = null;

    [SerializeField]
    private Button m_infoButton = null;
    [SerializeField]
    private GameObject m_infoTarget = null;

    [SerializeField]
    private Button m_config = null;
    [SerializeField]
    private GameObject m_configTarget = null;

    [SerializeField]
    private Button m_desktopButton = null;
    [SerializeField]
    private Button m_vrButton = null;
    
    [SerializeField]
    private GameObject m_connectionIcon = null;

    [SerializeField]
    private Button m_buttonFormationPilote = null;
    [SerializeField]
    private IHMVRButtonIcon m_scriptIHMVRButtonIcon = null;
    [SerializeField]
    private GameObject m_buttonFormationPiloteTarget = null;

    /// <summary>
    /// Set only when Start found the player already initialized; OnDestroy reads it to know whether
    /// the OnAfterStart handlers were ever subscribed.
    /// </summary>
    private bool m_wasInitialized = false;

    private void Start()
    {
        m_applicationQuitButton.onClick.AddListener(ToggleApplicationQuit);

        m_desktopButton.onClick.AddListener(SwitchMode);
        m_vrButton.onClick.AddListener(SwitchMode);

        // When the player is already initialized the license check and button layout run now;
        // otherwise they wait for VSPlayer.OnAfterStart, and m_wasInitialized records which path
        // was taken.
        if (Script.VSPlayer.Instance.IsInitialized)
        {
            CheckForSwitchLicense();
            InitializeSwitchButtons();
            m_wasInitialized = true;
        }
        else
        {
            VSPlayer.OnAfterStart += CheckForSwitchLicense; 
            VSPlayer.OnAfterStart += InitializeSwitchButtons;
        }

        VSPlayer.OnAfterSwitchingToDesktop += UpdateButtonsToDesktop;
        VSPlayer.OnAfterSwitchingToVr += UpdateButtonsToVR;

        GlobalManager.Instance.APIManager.OnAPIConnect += ToggleConnectionIconOn;
        GlobalManager.Instance.APIManager.OnAPIDisconnect += ToggleConnectionIconOff;

        m_infoButton.onClick.AddListener(ToggleGui);

        m_config.onClick.AddListener(ToggleConfig);
        // The H key and the config button share ToggleConfig, so both open and close the same
        // configuration panel.
        InputManager.OnKeyHIsDown += ToggleConfig;

        m_buttonFormationPilote.onClick.AddListener(ToggleIHMFormationPilote);

        // A PowerWall button click in the configuration menu re-runs the license check that sets
        // both switch buttons' interactable state.
        ConfigurationMenu.ActionOnPowerWallButtonClicked += TryUnBlockSwitchDesktopVRButton;

        // The XR mode being left is stored on the VR button icon just before the switch to
        // desktop, so SwitchMode can later return to that same mode.
        VSPlayer.BeforeSwitchingToDesktop += SetLastXrMode;
    }

    private void CheckForSwitchLicense()
    {
        CheckButtonsInteractableBasedOnDesktopLicense();
    }

    private void CheckButtonsInteractableBasedOnDesktopLicense()
    {
        LicenseGlobalManager licenseGlobalManager = LicenseGlobalManager.Instance;
        // Both buttons stay usable when no LicenseGlobalManager instance exists; otherwise they
        // follow FeaturesManager.DesktopFlag. Example: a manager present with DesktopFlag false
        // gives false, disabling both buttons.
        bool isButtonInteractable = !licenseGlobalManager || licenseGlobalManager && licenseGlobalManager.FeaturesManager.DesktopFlag;
        
        m_vrButton.interactable = isButtonInteractable;
        m_desktopButton.interactable = isButtonInteractable;
    }

    private void TryUnBlockSwitchDesktopVRButton()
    {
        CheckButtonsInteractableBasedOnDesktopLicense();
    }

    private void SetLastXrMode()
    {
        // PowerWall mode is checked first; any other mode is recorded as VR. The icon is then
        // refreshed so the VR button shows the recorded mode.
        if (InputManager.IsPowerWallMode())
        {
            m_scriptIHMVRButtonIcon.SetLastXRModeToPowerWall();
        }
        else
        {
            m_scriptIHMVRButtonIcon.SetLastXRModeToVR();
        }
        m_scriptIHMVRButtonIcon.RefreshIconImage();
    }

    private void InitializeSwitchButtons()
    {
        if (Script.VSPlayer.Instance.IsVRMode())
        {
            UpdateButtonsToVR();
        }
        else
        {
            UpdateButtonsToDesktop();
        }
    }

    /// <summary>
    /// In VR only the desktop button is visible, as the way back; UpdateButtonsToDesktop does the
    /// reverse and refreshes the icon before showing the VR button.
    /// </summary>
    private void UpdateButtonsToVR() 
    {
        m_desktopButton.gameObject.SetActive(true);
        m_vrButton.gameObject.SetActive(false);
    }

    private void UpdateButtonsToDesktop()
    {
        m_desktopButton.gameObject.SetActive(false);
        m_scriptIHMVRButtonIcon.RefreshIconImage();
        m_vrButton.gameObject.SetActive(true);
    }

    private void ToggleConnectionIconOn()
    {
        m_connectionIcon.SetActive(true);
    }

    private void ToggleConnectionIconOff()
    {
        m_connectionIcon.SetActive(false);
    }

    /// <summary>
    /// Hides the button of the mode already in use so the right one shows early; the other button
    /// is not activated here, which is left to the Start or OnAfterStart layout.
    /// </summary>
    private void Awake()
    {
        if (Script.VSPlayer.Instance.IsVRMode())
        {
            m_desktopButton.gameObject.SetActive(false);
        }
        else
        {
            m_vrButton.gameObject.SetActive(false);
        }
    }

    private void ToggleApplicationQuit()
    {
        if (m_applicationQuitTarget)
        {
            // Closing also hides the shared parent, so no empty parent stays visible.
            if (m_applicationQuitTarget.activeSelf)
            {
                m_parametersAndInfoMainObject.SetActive(false);
                m_applicationQuitTarget.SetActive(false);
            }
            else
            {
                // Opening the quit panel shows the shared parent, like the other panels, and hides
                // the other panels so only the quit prompt stays visible.
                m_parametersAndInfoMainObject.SetActive(true);
                HideAll();
                m_applicationQuitTarget.SetActive(true);
            }
        }
    }
    /// <summary>
    /// The target mode comes from the icon's last recorded XR mode, not from which button was
    /// clicked, since both buttons call this method. Any value other than VR or PowerWall only logs
    /// an error.
    /// </summary>
    private void SwitchMode()
    {
        ConfigurationMenu configurationMenu = GlobalManager.Instance.ConfigManager?.VSConfigurationIhmManager.GetConfigurationMenu();
        switch (m_scriptIHMVRButtonIcon.GetLastXRMode())
        {
            case IHMVRButtonIcon.XRModes.VR:
                configurationMenu.SwitchDesktopVr();
                break;
            case IHMVRButtonIcon.XRModes.PowerWall:
                configurationMenu.SwitchDesktopVrPowerWall();
                break;
            default:
                Debug.LogError("[IHMMenu : SwitchMode] XRMode dont exist");
                break;
        }
    }

    public void ToggleGui()
    {
        if (m_infoTarget)
        {
            if (m_infoTarget.activeSelf)
            {
                m_parametersAndInfoMainObject.SetActive(false);
                m_infoTarget.SetActive(false);
            }
            else
            {
                m_parametersAndInfoMainObject.SetActive(true);
                HideAll();
                m_infoTarget.SetActive(true);
            }
        }
    }

    public void SetConfigValue(bool isOn)
    {
        if (!m_configTarget)
        {
            Debug.LogError("[IHMMenu] ConfigTarget not set");
            return;
        }

        // Requesting the state the panel already has returns without touching the shared parent or
        // the other panels.
        if (isOn == m_configTarget.activeSelf)
        {
            return;
        }

        if (isOn)
        {
            SetConfigOn();
        }
        else
        {
            SetConfigOff();
        }
    }

    public void ToggleConfig()
    {
        if (m_configTarget)
        {
            SetConfigValue(!m_configTarget.activeSelf);
        }
    }

    private void SetConfigOn()
    {
        m_parametersAndInfoMainObject.SetActive(true);
        HideAll();
        m_configTarget.SetActive(true);
    }

    private void SetConfigOff()
    {
        m_parametersAndInfoMainObject.SetActive(false);
        m_configTarget.SetActive(false);
    }

    /// <summary>
    /// Deactivates all four panel targets but leaves the shared parent as it is; each opener
    /// activates the parent itself.
    /// </summary>
    private void HideAll()
    {
        m_configTarget?.SetActive(false);
        m_infoTarget?.SetActive(false);
        m_applicationQuitTarget?.SetActive(false);
        m_buttonFormationPiloteTarget.SetActive(false);
    }

    /// <summary>
    /// activeInHierarchy is false whenever the shared parent is inactive, and only the config and
    /// info panels are checked, so an open quit or formation-pilote panel does not count.
    /// </summary>
    public bool IsMenuOpen()
    {
        return m_configTarget.activeInHierarchy || m_infoTarget.activeInHierarchy;
    }

    public void StartHighlight()
    {
        // Uses the first BlinkingButtonBehaviour found on the config button or its children.
        m_config.GetComponentInChildren<BlinkingButtonBehaviour>().StartBlinking();
    }

    public void ToggleIHMFormationPilote()
    {
        if (m_buttonFormationPiloteTarget)
        {
            if (m_buttonFormationPiloteTarget.activeSelf)
            {
                m_parametersAndInfoMainObject.SetActive(false);
                m_buttonFormationPiloteTarget.SetActive(false);
            }
            else
            {
                m_parametersAndInfoMainObject.SetActive(true);
                HideAll();
                m_buttonFormationPiloteTarget.SetActive(true);
            }
        }
    }

    private void OnDestroy()
    {
        m_applicationQuitButton.onClick.RemoveListener(ToggleApplicationQuit);

        m_desktopButton.onClick.RemoveListener(SwitchMode);
        m_vrButton.onClick.RemoveListener(SwitchMode);

        // The OnAfterStart handlers are removed only when Start subscribed them, that is when the
        // player was not yet initialized.
        if (!m_wasInitialized)
        {
            VSPlayer.OnAfterStart -= CheckForSwitchLicense;
            VSPlayer.OnAfterStart -= InitializeSwitchButtons;
        }
        VSPlayer.OnAfterSwitchingToDesktop -= UpdateButtonsToDesktop;
        VSPlayer.OnAfterSwitchingToVr -= UpdateButtonsToVR;

        GlobalManager.Instance.APIManager.OnAPIConnect -= ToggleConnectionIconOn;
        GlobalManager.Instance.APIManager.OnAPIDisconnect -= ToggleConnectionIconOff;

        m_infoButton.onClick.RemoveListener(ToggleGui);

        m_config.onClick.RemoveListener(ToggleConfig);
        InputManager.OnKeyHIsDown -= ToggleConfig;

        m_buttonFormationPilote.onClick.RemoveListener(ToggleIHMFormationPilote);

        ConfigurationMenu.ActionOnPowerWallButtonClicked -= TryUnBlockSwitchDesktopVRButton;

        VSPlayer.BeforeSwitchingToDesktop -= SetLastXrMode;
    }
}
