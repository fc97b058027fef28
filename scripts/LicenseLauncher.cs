/*
 * Bridges the license screens and LicenseManager. On Start it registers itself as the singleton
 * manager's m_launcher. The manager then picks the current launcher and license menu variants
 * through the LauncherMenu and LicenseMenu properties, writes status texts through the Set*
 * methods, and calls SetMenus to navigate. UI button handlers forward to the manager only when it
 * was found. launcherOrLicense remembers which of the two screens was showing when the launcher
 * variant was swapped, so SetMenus returns the user to that same screen in its new variant.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class LicenseLauncher : MonoBehaviour
{
    #region Private things
    private string trialDaysString = "Trial Days Remaining: ";
    /// <summary>
    /// True means the launcher menu, not the license menu, was on screen at the last launcher-menu
    /// swap; SetLauncherMenu and SetLicenseMenu each navigate only in their matching case.
    /// </summary>
    private bool launcherOrLicense = true;

    private LicenseManager m_licenseManager;
    #endregion Private things

    #region Public things
    public MenuGenerator MenuGenerator;

    public LaunchMenuBehaviour LauncherMenuNoLicenseNoTrial;
    public LaunchMenuBehaviour LauncherMenuNoLicenseTrial;
    public LaunchMenuBehaviour LauncherMenuLicense;
    public LaunchMenuBehaviour LauncherMenuLicenseExpirated;
    [SerializeField]
    private LaunchMenuBehaviour currentLauncherMenu;
    public LaunchMenuBehaviour LauncherMenu
    {
        set
        {
            // The comparison uses the old menu before it is replaced, so the flag reflects what
            // was displayed. For example, if the license menu is showing, the flag becomes false,
            // and SetMenus re-navigates to the current license menu instead of the launcher.
            launcherOrLicense = (MenuGenerator.CurrentDisplayedMenu.gameObject == currentLauncherMenu.gameObject);
            currentLauncherMenu = value;
        }
        get { return currentLauncherMenu; }
    }
    [SerializeField] private Button m_startButton, m_startTrialButton;
    

    public LicenseMenuBehaviour LicenseMenuNotActivated;
    public LicenseMenuBehaviour LicenseMenuActivated;
    [SerializeField]
    private LicenseMenuBehaviour currentLicenseMenu;
    public LicenseMenuBehaviour LicenseMenu
    {
        set { currentLicenseMenu = value; }
        get { return currentLicenseMenu; }
    }
    #endregion Public things

    #region Unity callbacks
    // Start is called before the first frame update
    void Start()
    {
        m_licenseManager = LicenseManager.licenseManager;
        // Without the manager every UI handler below becomes a no-op, because each one checks
        // m_licenseManager first.
        if (!m_licenseManager)
        {
            Debug.LogError("LicenseLauncher: Start(): No LicenseManager found. Check LicenseManager.cs singleton");
            return;
        }
        // Registering here lets the manager push menu choices and texts back into this component.
        m_licenseManager.m_launcher = this;
    }
    #endregion Unity callbacks

    #region Method called by the "UI"
    public void ActivateLicense()
    {
        if (m_licenseManager)
        {
            m_licenseManager.Activate();
        }
    }

    public void StartApplication()
    {
        if (m_licenseManager)
        {
            // The callback runs only if the manager actually begins loading the scene, so the
            // start buttons are greyed out only when a start happens.
            m_licenseManager.StartApplication(DeactivateStartButtonsBeforeLoadingScene);
        }
    }

    private void DeactivateStartButtonsBeforeLoadingScene()
    {
        if (m_startButton)
        {
            // The target graphic is painted with the disabled colour directly, in addition to
            // turning off both the component and interactable.
            m_startButton.targetGraphic.color = m_startButton.colors.disabledColor;
            m_startButton.enabled = false;
            m_startButton.interactable = false;
        }
        if (m_startTrialButton)
        {
            m_startTrialButton.targetGraphic.color = m_startTrialButton.colors.disabledColor;
            m_startTrialButton.enabled = false;
            m_startTrialButton.interactable = false;
        }
    }

    public void DeactivateLicense()
    {
        if (m_licenseManager)
        {
            m_licenseManager.Deactivate();
        }
    }

    public void ChangeLicense()
    {
        if (m_licenseManager)
        {
            // Changing the key erases the stored product key and then relaunches the activation
            // tool.
            m_licenseManager.ChangeProductKey();
        }
    }

    public void QuitApplication()
    {
        Application.Quit();
    }

    public void GoToLauncherMenu()
    {
        MenuGenerator.Navigate(currentLauncherMenu.gameObject);
    }

    public void GoToLicenseMenu()
    {
        MenuGenerator.Navigate(currentLicenseMenu.gameObject);
    }
    #endregion Method called by the "UI"

    #region Public methods
    public void SetMenus()
    {
        SetLauncherMenu();
        SetLicenseMenu();
    }

    public void SetLicenseMenu()
    {
        if (!launcherOrLicense)
        {
            // Navigates only when the license screen was the one displayed; see launcherOrLicense.
            MenuGenerator.Navigate(currentLicenseMenu.gameObject);
        }
    }

    public void SetLauncherMenu()
    {
        if (launcherOrLicense)
        {
            MenuGenerator.Navigate(currentLauncherMenu.gameObject);
        }
    }

    public void SetProductKey(string key)
    {
        // Null-checked so that license menu variants without this field are skipped.
        if (currentLicenseMenu.productKeyInMemory)
        {
            currentLicenseMenu.productKeyInMemory.text = key;
        }
    }

    public void SetExpirationDate(string date)
    {
        if (currentLauncherMenu.expirationDate)
        {
            // A date string d appears on two lines, "Expires on:" and then d.
            currentLauncherMenu.expirationDate.text = "Expires on:\n" + date;
        }
    }

    public void SetLicenseValidity(string text, bool autoSizeText=false)
    {
        if (currentLauncherMenu.licenseValidity)
        {
            // Auto-sizing is enabled only on request, within a font size of 10 to 72; the long
            // internet-check message passes true.
            currentLauncherMenu.licenseValidity.enableAutoSizing = autoSizeText;
            currentLauncherMenu.licenseValidity.fontSizeMin = 10;
            currentLauncherMenu.licenseValidity.fontSizeMax = 72;
            currentLauncherMenu.licenseValidity.text = text;
        }
    }

    public void SetTrial(string text)
    {
        if (currentLauncherMenu.trialDaysRemaining)
        {
            currentLauncherMenu.trialDaysRemaining.text = text;
        }
    }

    #endregion Public methods
}
