/*
 * Wraps TurboActivate licensing as a scene singleton. Start builds the TurboActivate instance from
 * the serialized vGUID and its .dat file and runs a genuine check with a grace period.
 * CheckForLicense then derives isGenuine, isValid, the trial state and the expiration state in
 * that order. It sets needToRefresh so that Update calls RefreshLauncherMenu, which selects menu
 * variants on m_launcher and writes their texts. Activate runs an external activation executable,
 * and its exit re-runs CheckForLicense. StartApplication loads scene 1 only for a valid, unexpired
 * license or an active trial.
 */
using wyDay.TurboActivate;
using System;
using System.IO;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using WebSocketSharp;
using Debug = UnityEngine.Debug;

[Obsolete]
public class LicenseManager : MonoBehaviour
{
    /// <summary>
    /// Used only to invoke CheckForLicense from the process Exited handler.
    /// </summary>
    private delegate void IsActivatedDelegate();

    /// <summary>
    /// Set by the first Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static LicenseManager licenseManager;

    #region Private variables
    private TurboActivate ta;
    /// <summary>
    /// The same flags are passed to both UseTrial and TrialDaysRemaining, so both calls address the
    /// same trial.
    /// </summary>
    private readonly TA_Flags trialFlags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL;

    /// <summary>
    /// True after a passing genuine check or activation; cleared by a successful Deactivate.
    /// </summary>
    private bool isGenuine;
    /// <summary>
    /// Set only in CheckIsValid as isGenuine combined with ta.IsActivated(), and downgraded by
    /// GetKey when no key can be read.
    /// </summary>
    private bool isValid;
    private bool productKeyHasChanged;
    #endregion Private variables

    #region Public variables
    public LicenseLauncher m_launcher;
    /// <summary>
    /// True when the last CheckForTrial found more than zero days remaining.
    /// </summary>
    [SerializeField] private bool isTrial;
    [SerializeField] private bool isExpirationDateValid;
    #endregion Public variables

    #region IsGenuine constants
    // The number of days between checks with the licensing servers.
    private const uint DaysBetweenChecks = 30;

    // The number of days a computer's genuine validation is valid if the licensing servers are
    // unavailable.
    private const uint GracePeriodLength = 7;
    /// <summary>
    /// Set by CheckTrialAndExpiration and cleared at the end of RefreshLauncherMenu; Update polls
    /// it every frame.
    /// </summary>
    private bool needToRefresh;
    /// <summary>
    /// Days remaining, stored as text for the trial menu messages.
    /// </summary>
    private string trialDate;
    private string expirationDate;
    #endregion IsGenuine constants

    /// <summary>
    /// Must equal one of the two constants below to select the .dat file and the activation
    /// executable folder; any other value only logs an error.
    /// </summary>
    [SerializeField] private string m_turboActivatevGUID;
    private const string m_NPGVvGUID = "YOUR_NORRINO_VGUID";
    private const string m_ViSuvGUID = "YOUR_GALMENO_VGUID";

    private const string m_NPGVdatPath = "/NORRINO/TurboActivate.dat";
    private const string m_ViSudatPath = "/LimeLM/TurboActivate.dat";

    /// <summary>
    /// Set when the startup check fails on an already activated machine. CheckForLicense then
    /// re-verifies with the servers, and the no-license menu shows the internet message.
    /// </summary>
    private bool m_isInternetCheckNeeded = false;

    #region Unity callbacks
    private void Awake()
    {
        if (!licenseManager)
        {
            licenseManager = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // Initialization must run first, because CheckForLicense uses ta.
        Initialization();
        CheckForLicense();
    }
    private void Update()
    {
        if (needToRefresh)
        {
            RefreshLauncherMenu();
        }
    }
    #endregion Unity callbacks

    #region Licensing related methods
    public void Initialization()
    {
        try
        {
            string datPath = "";
            switch (m_turboActivatevGUID)
            {
                case m_ViSuvGUID:
                    datPath = m_ViSudatPath;
                    break;
                case m_NPGVvGUID:
                    datPath = m_NPGVdatPath;
                    break;
                default:
                    Debug.LogError("Error: Empty TurboActivate vGUID. See 'LicenseManager' in Editor's Hierarchy");
                    break;
            }
            // This initializes the TurboActivate class.
            ta = new TurboActivate(m_turboActivatevGUID, Application.streamingAssetsPath + datPath);

            // Asks the servers again only every 30 days and tolerates 7 days of unreachable
            // servers.
            IsGenuineResult result = ta.IsGenuine(DaysBetweenChecks, GracePeriodLength, true, true);
            // InternetError still counts as genuine here, so failing to reach the servers alone
            // does not mark the license non-genuine.
            isGenuine = (result == IsGenuineResult.Genuine || result == IsGenuineResult.GenuineFeaturesChanged || result == IsGenuineResult.InternetError);

            // The machine is activated but failed the check, so a server re-verification is
            // deferred to CheckForLicense.
            if (!isGenuine && ta.IsActivated())
            {
                Debug.LogError("LicenseManager :: Init : Need an internet check-up");
                m_isInternetCheckNeeded = true;
            }
        }
        catch (TurboActivateException e)
        {
            Debug.Log("DEBUG LICENSING : Failed to activate : " + e.Message + "; " + e.Source + "; " + e.StackTrace + "; " + e.TargetSite);
            // Any TurboActivate failure during setup quits the application.
            Application.Quit();
        }
    }

    #region License activation/deactivation methods
    /// <summary>
    /// Launches the TurboActivate.exe located in the corresponding folder (NORRINO or LimeLM)
    /// </summary>
    public void Activate()
    {
        // The activation tool is launched only when no genuine license is held.
        if (!isGenuine)
        {
            string path = "";
            switch (m_turboActivatevGUID)
            {
                case m_NPGVvGUID:
                    path = Path.Combine(Application.streamingAssetsPath, "NORRINO", "TurboActivate.exe");
                    break;
                case m_ViSuvGUID:
                    path = Path.Combine(Application.streamingAssetsPath, "LimeLM", "TurboActivate.exe");
                    break;
                default:
                    break;
            }

            Process p = new Process()
            {
                StartInfo = { FileName = path },
                // Make the Exited event fire when the process ends
                EnableRaisingEvents = true
            };

            p.Exited += p_Exited;
            p.Start();
        }
    }

    private void p_Exited(object sender, EventArgs e)
    {
        // Unsubscribe this event from being called more than once
        ((Process)sender).Exited -= p_Exited;
        // Re-checks the license after the tool closes. Exited is raised on a thread-pool thread,
        // so the normal path only sets needToRefresh and leaves the menu update to Update on the
        // main thread.
        new IsActivatedDelegate(CheckForLicense).Invoke();
    }

    /// <summary>
    /// Derives the license state: it reads activation, re-verifies if flagged, then recomputes
    /// validity, trial and expiration. A failing activation query quits the application.
    /// </summary>
    private void CheckForLicense()
    {
        bool isActivated = false;
        try
        {
            isActivated = ta.IsActivated();
        }
        catch (TurboActivateException e)
        {
            Debug.Log("DEBUG LICENSING : Failed to check if activated: " + e.Message);
            Application.Quit();
            return;
        }
        if (isActivated)
        {
            if (m_isInternetCheckNeeded)
            {
                // If re-verification fails, the state is computed and the menus are refreshed at
                // once; the early return keeps isGenuine false.
                isGenuine = ReVerifyWithServersImmediately();
                if (!isGenuine)
                {
                    Debug.LogError("LicenseManager :: Start : License is not genuine");
                    CheckIsValid();
                    CheckTrialAndExpiration();
                    RefreshLauncherMenu();
                    return;
                }
            }
            // An activated machine with no pending re-check is treated as genuine.
            isGenuine = true;
            Debug.Log("LicenseManager :: Start : License is now activated");
        }

        // Runs whether or not the machine is activated; when it is not, isGenuine keeps its
        // previous value.
        CheckIsValid();
        CheckTrialAndExpiration();
    }

    private bool ReVerifyWithServersImmediately()
    {
        // The no-argument IsGenuine contacts the servers now, and InternetError counts as a
        // failure here, unlike in Initialization.
        IsGenuineResult result = ta.IsGenuine();
        return (result == IsGenuineResult.Genuine || result == IsGenuineResult.GenuineFeaturesChanged);
    }
    #endregion License activation/deactivation methods

    /// <summary>
    /// Cases: invalid with trial loads the scene; invalid without trial does nothing; valid with an
    /// unexpired date or a trial loads the scene; valid, expired and without trial does nothing.
    /// actionBeforeStart runs just before loading.
    /// </summary>
    public void StartApplication(UnityAction actionBeforeStart=null)
    {
        if (!isValid)
        {
            if (isTrial)
            {
                if (actionBeforeStart != null)
                {
                    actionBeforeStart();
                }
                Debug.Log("LICENSE DEBUG: Not valid, but trial");
                StartCoroutine(LoadScene(1));
            }
            else
            {
                Debug.Log("LICENSE DEBUG: Not valid, nor trial");
            }
            return;
        }
        if (isExpirationDateValid || isTrial)
        {
            if (actionBeforeStart != null)
            {
                actionBeforeStart();
            }
            Debug.Log("LICENSE DEBUG: genuine and valid");
            StartCoroutine(LoadScene(1));
        }
    }
    private System.Collections.IEnumerator LoadScene(int level)
    {
        // Single mode replaces the launcher scene with build index 1, and the coroutine yields
        // each frame until the load is done.
        AsyncOperation asyncLoadLevel = SceneManager.LoadSceneAsync(level, LoadSceneMode.Single);
        while (!asyncLoadLevel.isDone)
            yield return null;

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Deactivates the license
    /// </summary>
    public void Deactivate()
    {
        // Keeps the stored product key, then re-checks so that the flags and menus reflect the
        // deactivation.
        Deactivate(false);
        CheckForLicense();
    }

    public void ChangeProductKey()
    {
        Deactivate(true);
        Activate();
    }

    private void Deactivate(bool eraseProductKey)
    {
        // Deactivation is attempted only while genuine, and a thrown failure leaves isGenuine
        // true.
        if (isGenuine)
        {
            try
            {
                ta.Deactivate(eraseProductKey);
            }
            catch (TurboActivateException e)
            {
                Debug.Log("DEBUG LICENSING : Failed to deactivate: " + e.Message);
                return;
            }

            isGenuine = false;
            Debug.Log("DEBUG LICENSING : License successfully deactivated");
        }
        else
        {
            Debug.Log("DEBUG LICENSING : No License to deactivate");
        }
    }

    /// <summary>
    /// Check if it is still valid
    /// </summary>
    public void CheckIsValid()
    {
        if (isGenuine && ta.IsActivated())
        {
            isValid = true;
            Debug.Log("LicenseManager :: Start : License is valid");
        }
        else
        {
            isValid = false;
            Debug.LogError("LicenseManager :: Start : License is invalid");
        }
    }

    /// <summary>
    /// Check if the license is valid and if the trial is still active.
    /// </summary>
    public void CheckForTrial()
    {
        uint daysRemaining = 0;
        try
        {
            // Starts or continues the trial. On any exception daysRemaining stays 0, so isTrial
            // becomes false.
            ta.UseTrial(trialFlags, null);
            daysRemaining = ta.TrialDaysRemaining(trialFlags);
        }
        catch (TurboActivateException e)
        {
            Debug.Log("DEBUG LICENSING : Failed to start the trial: " + e.Message);    
        }

        // For example, 12 days left gives isTrial true and trialDate "12".
        if (daysRemaining <= 0)
        {
            isTrial = false;
        }
        else
        {
            isTrial = true;
        }

        trialDate = daysRemaining.ToString();
        Debug.Log("LicenseManager :: Your trial expires in " + daysRemaining);
    }

    public void CheckForExpirationDate()
    {
        string expirationDateString = GetExpirationDate();
        // This sentinel comes from GetExpirationDate when the "expiration" feature cannot be read,
        // and a license without an expiry counts as unexpired.
        if (expirationDateString.Equals("No expiration date"))
        {
            isExpirationDateValid = true;
        }
        else
        {
            // Otherwise TurboActivate decides whether the feature's date has not yet passed.
            isExpirationDateValid = ta.IsDateValid(expirationDateString, TA_DateCheckFlags.TA_HAS_NOT_EXPIRED);
        }
        Debug.Log("LicenseManager :: expiration date = " + expirationDateString);
        if (isExpirationDateValid)
        {
            Debug.Log("LicenseManager :: Expiration date not passed yet");
        }
        else
        {
            Debug.Log("LicenseManager :: Expiration date has passed");
        }
    }

    public string GetExpirationDate()
    {
        string expirationDate = "No expiration date";
        try
        {
            // Any exception keeps the sentinel, which CheckForExpirationDate matches by exact
            // text.
            expirationDate = ta.GetFeatureValue("expiration");
        }
        catch (Exception)
        {
            Debug.Log("LicenseManager :: No expiration date");
        }
        return expirationDate;
    }

    public void CheckTrialAndExpiration()
    {
        CheckForTrial();
        // Expiration is checked only for valid licenses; otherwise isExpirationDateValid keeps its
        // last value.
        if (isValid)
        {
            CheckForExpirationDate();
        }
        needToRefresh = true; // To run it at the next Update call when the Unity main thread is done the Authentication process
    }

    /// <summary>
    /// Get the value of the product key in memory. If no product key is found, it will deactivate the license and refresh the launcher menu.
    /// </summary>
    /// <returns></returns>
    public string GetKey()
    {
        // Returns one of two status strings and never the key itself.
        string productKey = "No product key in memory";
        try
        {
            // An empty key gives the "No product key" text without entering the catch block.
            if (!ta.GetPKey().IsNullOrEmpty())
            {
                productKey = "Product key in memory found";
            }
        }
        catch (Exception)
        {
            Debug.Log("DEBUG LICENSING: No product key in memory");
            // Only the exception path downgrades a valid license and refreshes the menus. The
            // nested RefreshLauncherMenu calls GetKey again, but isValid is false by then, so the
            // refresh does not repeat.
            if (isValid)
            {
                isValid = false;
                if (ta.IsActivated())
                {
                    ta.Deactivate(false);
                    isGenuine = false;
                }
                RefreshLauncherMenu();
            }
        }
        return productKey;
    }

    /// <summary>
    /// Chooses the menus. A valid, unexpired license gets the licensed variants. A valid, expired
    /// license gets the trial or no-trial launcher with the activated license menu. An invalid
    /// license gets the trial or no-trial launcher with the not-activated license menu. It then
    /// writes the key status, navigates and clears the refresh flag.
    /// </summary>
    public void RefreshLauncherMenu()
    {
        if (isValid)
        {
            if (isExpirationDateValid)
            {
                IsValidAndNotExpired();
            }
            else
            {
                if (isTrial)
                {
                    IsValidExpiredButTrial();
                }
                else
                {
                    IsValidExpiredNotTrial();
                }
                // Set after the helper, because the expired helpers do not choose a license menu
                // themselves.
                m_launcher.LicenseMenu = m_launcher.LicenseMenuActivated;
            }
        }
        else
        {
            if (isTrial)
            {
                IsNotValidButTrial();
            }
            else
            {
                IsNotValidAndNotTrial();
            }
            m_launcher.LicenseMenu = m_launcher.LicenseMenuNotActivated;
        }
        m_launcher.SetProductKey(GetKey());
        m_launcher.SetMenus();
        needToRefresh = false;
    }

    public void IsValidAndNotExpired()
    {
        Debug.Log("LicenseManager :: License is valid and not expired");
        // Through the LauncherMenu setter, the launcher records which screen was displayed before
        // the swap.
        m_launcher.LauncherMenu = m_launcher.LauncherMenuLicense;
        m_launcher.LicenseMenu = m_launcher.LicenseMenuActivated;
        m_launcher.SetLicenseValidity("License is activated and valid");
        m_launcher.SetExpirationDate(GetExpirationDate());
    }

    public void IsValidExpiredButTrial()
    {
        Debug.Log("LicenseManager :: License is valid but has expired. Trial days are still available.");
        m_launcher.LauncherMenu = m_launcher.LauncherMenuNoLicenseTrial;
        m_launcher.SetLicenseValidity("License has expired but free trial is still available");
        // trialDate comes from the most recent CheckForTrial.
        m_launcher.SetTrial("Trial days remaining: " + trialDate);
    }

    public void IsValidExpiredNotTrial()
    {
        Debug.Log("LicenseManager :: License is valid but has expired. No more trial days available.");
        m_launcher.LauncherMenu = m_launcher.LauncherMenuNoLicenseNoTrial;
        m_launcher.SetLicenseValidity("License has expired");
    }

    public void IsNotValidButTrial()
    {
        Debug.Log("LicenseManager :: License is not valid but trial days are still available.");
        m_launcher.LauncherMenu = m_launcher.LauncherMenuNoLicenseTrial;
        m_launcher.SetLicenseValidity("No activated license but free trial is still available");
        m_launcher.SetTrial("Trial days remaining: " + trialDate);
    }

    public void IsNotValidAndNotTrial()
    {
        m_launcher.LauncherMenu = m_launcher.LauncherMenuNoLicenseNoTrial;
        // The message depends on whether a server re-verification is pending.
        if (m_isInternetCheckNeeded)
        {
            Debug.Log("LicenseManager :: License is not valid, there are no trial days remaining, need an internet check-up to update license status.");
            m_launcher.SetLicenseValidity("Une vérification de la validité de la licence est nécessaire\nPour cela, veuillez relancer l'application avec un accès à internet", true);
        }
        else
        {
            Debug.Log("LicenseManager :: License is not valid and there are no trial days remaining. Need to activate license.");
            m_launcher.SetLicenseValidity("Veuillez activer une licence pour lancer l'application");
        }
    }
    #endregion

    public void GoBackToLicenseLauncherScene()
    {
        SceneManager.LoadScene(0);
        // Unity does not call Start again on a surviving component, so it is invoked directly to
        // rebuild TurboActivate and redo the license check.
        Start();
    }
}
