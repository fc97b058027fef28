/*
 * Drives the whole licensing flow on top of the Cryptlex LexActivator library: at startup it picks
 * a license key from a .lic file beside the executable or from the stored activation, checks or
 * activates it, and waits a bounded time for the server callback. Every result ends up as an
 * integer status, and ProcessStatus routes it to the main scene, the trial checks, the offline
 * fallback or the license UI prefab. The LicenseStatus setter triggers that routing. Code that
 * must only record a code writes m_licenseStatus directly. Metric calls are forwarded to
 * LicenseMetrics, and on destroy a hosted-floating token is released.
 */
using System.Collections;
using JetBrains.Annotations;
using Script.General;
using Script.General.Custom_Build;
using Script.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System;
using System.IO;
using System.Threading.Tasks;
using Cryptlex;
using WebSocketSharp;
using static Cryptlex.LexActivator;
using static Cryptlex.LexStatusCodes;

namespace Script.Licensing.Cryptlex
{
    /// <summary>
    /// Behaves as a scene singleton found lazily through Instance. Listeners subscribe to the
    /// public UnityAction fields to follow status changes, errors, waiting and scene transitions.
    /// Start must run before any public activation call, because it fills m_selectedProduct and
    /// registers the product with LexActivator.
    /// </summary>
    public class LicenseGlobalManager : MonoBehaviour
    {
        [SerializeField]
        private CustomProductConfiguration m_selectedProduct = null;
        /// <summary>
        /// Custom status codes used alongside LexStatusCodes values in ProcessStatus. They must
        /// differ from every LexStatusCodes label in that switch, or the switch will not compile.
        /// </summary>
        public const int LICENSE_SHOW_TRIAL = 93;
        public const int LICENSE_TRIAL_OK = 94;
        /// <summary>
        /// Compared with LexActivator.GetLicenseType() in ReleaseToken to decide whether a floating
        /// token must be returned on destroy.
        /// </summary>
        private const string HOSTED_FLOATING_LICENSE_NAME = "hosted-floating";
        
        public static readonly string LA_OK_MESSAGE = "OK Message";
        public static readonly string LA_STANDARD_MESSAGE = "Standard Message";
        public static readonly string LA_FAIL_MESSAGE = "Fail Message";
        public static readonly string LA_EXPIRED_MESSAGE = "Expired Message";
        public static readonly string LA_SUSPENDED_MESSAGE = "Suspended Message";
        public static readonly string LA_GRACE_PERIOD_OVER_MESSAGE = "Grace Period Over Message";
        public static readonly string LA_TRIAL_EXPIRED_MESSAGE = "Trial Expired Message";
        public static readonly string LA_E_ACTIVATION_LIMIT_MESSAGE = "Activation Limit Message";
        public static readonly string LA_E_REVOKED_MESSAGE = "Revoked Message";
        public static readonly string LA_E_AUTHENTICATION_FAILED_MESSAGE = "Authentication Failed Message";
        public static readonly string LA_E_INET_MESSAGE = "Error Internet Message";
        public static readonly string LA_E_ACTIVATION_NOT_FOUND = "Activation Not Found Message";
        public static readonly string LA_INVALID_LICENSE_KEY_MESSAGE = "Invalid License Key Message";
        public static readonly string LA_E_DEACTIVATION_LIMIT = "Deactivation Limit Reached";
        public static readonly string LA_E_DEACTIVATION_LIMIT_SMALL = "Deactivation Limit Reached Small";
        public static readonly string UNDEFINED_MESSAGE = "Undefined Message";
        public static readonly string LOADING_MESSAGE = "Loading Message";
        public static readonly string WAITING_SERVER_RESPONSE_MESSAGE = "Waiting on server Message";
        public static readonly string LICENSE_LOCALIZATION_TABLE = "Licence";
        public static readonly string LA_TRIAL_ACTIVATED_MESSAGE = "Trial OK";
        public static readonly string TRIAL_PRODUCT_VERSION_NAME = "DEMO";

        /// <summary>
        /// Seconds WaitForServerResponse waits for the server callback: the longer limit on its
        /// first run, the shorter one on every later run.
        /// </summary>
        private static readonly int MAX_SERVER_TIMEOUT = 15;
        private static readonly int MIN_SERVER_TIMEOUT = 5;
        /// <summary>
        /// Backing field of LicenseStatus. Writing it directly records a code without running
        /// ProcessStatus, which is how paths that only stage a status avoid re-entering the
        /// routing.
        /// </summary>
        private int m_licenseStatus;
        /// <summary>
        /// Copied from the selected product by InitializeDependingOnProduct. m_sceneName is also
        /// used to detect and load the main scene.
        /// </summary>
        private string m_productData;
        private string m_productId;
        private string m_sceneName;

        public int LicenseStatus
        {
            get => m_licenseStatus;
            // Every assignment runs ProcessStatus at once, even when the value does not change, so
            // setting this property can load scenes, show UI or start trial checks.
            private set
            {
                m_licenseStatus = value;
                ProcessStatus();
            }
        }

        /// <summary>
        /// Set by the first WaitForServerResponse run. Until then, IsLicenseGenuine and
        /// ProcessLicenseKey register LicenseCallback with LexActivator. It also selects which
        /// timeout applies.
        /// </summary>
        private bool m_hasSetServerCallbackOnce = false;

        public bool HasTrialPolicy { get; private set; } = true;

        [SerializeField]
        private LicenseMetrics m_licenseMetrics = null;

        public string ProductVersionDisplayedName { get; private set; }
        
        public UInt32 ExpiryDateTimeStampsInSecondsFormat { get; private set; }
        
        
        /// <summary>
        /// Allows UpdateLicenseProperties to retry activation after an LA_FAIL. It is cleared by
        /// that retry and by every ProcessLicenseKey run, so at most one automatic retry happens.
        /// </summary>
        private bool m_canRetryLicenseActivation = true;

        public string LicenseKey { get; private set; }

        [SerializeField]
        private GameObject m_licenseUiPrefab = null;
        /// <summary>
        /// The single live license UI, created from m_licenseUiPrefab on demand or registered
        /// through SetCurrentInstanceOfUi.
        /// </summary>
        private LicensingConfigurationBehaviour m_instanceOfLicenseUi = null;
        
        /// <summary>
        /// Raised by LicenseCallback and polled by WaitForServerResponse. IsLicenseGenuine and the
        /// end of ProcessStatus reset it so the next wait starts fresh.
        /// </summary>
        private bool m_responseReceivedFromServer = false;
        
        [SerializeField]
        private LicenseFeaturesManager m_featuresManager = null;

        /// <summary>
        /// Content of the first readable .lic file found by SearchForLicFileAndTryActivate. When it
        /// is empty, startup falls back to the stored activation.
        /// </summary>
        private string m_licFileParsedValue = "";

        public LicenseFeaturesManager FeaturesManager => m_featuresManager;
        
        public UnityAction OnLicenseStatusUpdated = null;
        public UnityAction<LexActivatorException> OnLicenseErrorCatch = null;
        public UnityAction OnWaitingOnServer = null;
        public UnityAction OnLoadingMainScene = null;
        public UnityAction OnLoadingLicenseScene = null;
        public UnityAction OnLicenseSceneUnloaded = null;

        public bool TrialActivated { get; private set; }


        #region Singleton

        static LicenseGlobalManager _instance;
        static readonly object padlock = new object();
        /// <summary>
        /// Resolves lazily with FindObjectOfType under a double-checked lock. It returns null while
        /// no LicenseGlobalManager exists in the loaded scenes.
        /// </summary>
        public static LicenseGlobalManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = FindObjectOfType<LicenseGlobalManager>();
                        }
                    }
                }
                return _instance;
            }
        }
        private void Awake()
        {
            // Only removes a duplicate when Instance has already been resolved to another object
            // before this Awake runs.
            if (_instance && _instance != this)
            {
                Destroy(gameObject);
            }
        }

        #endregion
        private void Start()
        {
            // Order matters here: the product must be known before initialization, and the .lic
            // search must fill m_licFileParsedValue before
            // ActivateProductAndTryActivateCurrentLicense reads it.
            m_selectedProduct =
                CustomBuildConfiguration.GetSelectedProductConfigurationRuntime();
            
            SearchForLicFileAndTryActivate();
            ActivateProductAndTryActivateCurrentLicense();
            CreateNewLicenseFeaturesManager();

            m_licenseMetrics = new LicenseMetrics(this);
        }

        /// <summary>
        /// Chooses the startup path: a non-empty .lic value goes through key activation, otherwise
        /// the locally stored activation is checked for genuineness.
        /// </summary>
        public void ActivateProductAndTryActivateCurrentLicense()
        {
            if (!m_licFileParsedValue.IsNullOrEmpty())
            {
                Debug.Log("[LICENSE] Initialization with .lic file");
                InitializeProductWithKey(m_licFileParsedValue);
            }
            else
            {
                Debug.Log("[LICENSE] Initialization with local information");
                InitializeProductUser();
            }
        }

        /// <summary>
        /// Takes the raw .lic content as the key. The same trimmed key, when locally valid, skips a
        /// new activation. Any other case, including a failed key lookup, activates the given key.
        /// </summary>
        private void InitializeProductWithKey(string licenseKey)
        {
            InitializeDependingOnProduct();
            // First check if we don't already have the key somewhere
            // In case we do, determine its local validity and call it a day
            try
            {
                LicenseKey = LexActivator.GetLicenseKey();
            }
            catch (Exception e)
            {
                Debug.LogError("[LICENSE] Error while trying to get license key before activating licenseKey from lic file: " + e.Message);
            }
            
            bool shouldUseSavedLicense = false;
            if (!LicenseKey.IsNullOrEmpty())
            {
                // Only the argument is trimmed, so stored key "ABC" matches file content "ABC\n"
                // but not the other way round.
                if (string.Equals(licenseKey.Trim(), LicenseKey))
                {
                    shouldUseSavedLicense = LexActivator.IsLicenseValid() == LA_OK;
                }
            }

            if (shouldUseSavedLicense)
            {
                // Runs the genuine check first, so the callback is registered before
                // WaitForServerResponse starts polling.
                IsLicenseGenuine();
                StartCoroutine(WaitForServerResponse());
            }
            else
            {
                // Try to activate with given key
                ActivateLicense(licenseKey);
            }
        }

        /// <summary>
        /// Path used without a .lic file: checks the activation LexActivator already holds and then
        /// waits for the server before routing the status.
        /// </summary>
        private void InitializeProductUser()
        {
            InitializeDependingOnProduct();
            // If we already have the key, check online
            IsLicenseGenuine();
            StartCoroutine(WaitForServerResponse());
        }

        /// <summary>
        /// Creates the features manager and hooks it to OnLicenseStatusUpdated, so features are
        /// re-evaluated after every completed ProcessStatus.
        /// </summary>
        private void CreateNewLicenseFeaturesManager()
        {
            m_featuresManager = new LicenseFeaturesManager();
            m_featuresManager.Initialize();
            LinkLicenseProcessToFeaturesProcess();
        }

        private void LinkLicenseProcessToFeaturesProcess()
        {
            OnLicenseStatusUpdated += UpdateLicenseFeaturesManager;
        }

        private void UpdateLicenseFeaturesManager()
        {
            // Uses Unity's object truthiness check, so a missing or destroyed manager makes this a
            // no-op.
            if (!m_featuresManager)
            {
                return;
            }
            m_featuresManager.ProcessLicenseFeatures();
            m_featuresManager.ApplyLicenseFeatures();
        }

        private void OnSceneManagerOnSceneLoaded(Scene arg0, LoadSceneMode arg1)
        {
            OnLicenseStatusUpdated = null;
        }

        /// <summary>
        /// Polls once per frame until the callback flag is set or the timeout passes, then always
        /// calls ProcessStatus, so routing happens even without a server answer. For example, at 60
        /// fps the first wait lasts up to about 900 frames for 15 seconds, and later waits about
        /// 300 frames.
        /// </summary>
        IEnumerator WaitForServerResponse()
        {
            OnWaitingOnServer?.Invoke();
            float timerCount = 0f;
            if (!m_hasSetServerCallbackOnce)
            {
                m_hasSetServerCallbackOnce = true;
                while (timerCount < MAX_SERVER_TIMEOUT
                       && !m_responseReceivedFromServer)
                {
                    yield return new WaitForEndOfFrame();
                    timerCount += Time.deltaTime;
                }
            }
            else
            {
                while (timerCount < MIN_SERVER_TIMEOUT
                       && !m_responseReceivedFromServer)
                {
                    yield return new WaitForEndOfFrame();
                    timerCount += Time.deltaTime;
                }
            }
            // Only the 15-second limit is logged. A later 5-second wait that expires falls through
            // silently to ProcessStatus with whatever status was recorded last.
            if (timerCount >= MAX_SERVER_TIMEOUT)
            {
                Debug.LogError("[LICENSE] Max Server timeout reached. No response received from Cryptlex.");
            }
            ProcessStatus();
        }


        /// <summary>
        /// Without a selected product nothing is configured in LexActivator, and m_sceneName stays
        /// null.
        /// </summary>
        void InitializeDependingOnProduct()
        {
            if (m_selectedProduct == null)
            {
                return;
            }
            m_productData = m_selectedProduct.LicenseProductData;
            m_productId = m_selectedProduct.LicenseProductId;
            m_sceneName = m_selectedProduct.MainScene;
            HasTrialPolicy = m_selectedProduct.HasTrialPolicy;
            LexActivator.SetProductData(m_productData);
            // Registers the product with LA_USER permissions. This must precede any other
            // LexActivator call in this class that relies on the product.
            LexActivator.SetProductId(m_productId, LexActivator.PermissionFlags.LA_USER);
        }

        /// <summary>
        /// Public entry point for a user-entered key. Null or empty keys are rejected before the
        /// coroutine starts. Whitespace-only keys pass here and are rejected after trimming in
        /// ProcessLicenseKey.
        /// </summary>
        public void ActivateLicense(string licenseKey)
        {
            Debug.Log("[LICENSE] Trying to activate license");
            if (licenseKey.IsNullOrEmpty())
            {
                Debug.LogError("[LICENSE] Error while trying to activate an empty license key.");
                return;
            }
            StartCoroutine(ProcessLicenseKey(licenseKey));
        }

        public void IsLocallyGenuine()
        {
            IsLicenseGenuine();
        }

        /// <summary>
        /// Deactivates the current license and restarts at scene 0 only when the main scene is the
        /// active scene.
        /// </summary>
        public void DeactivateLicense()
        {
            var activeScene = SceneManager.GetActiveScene();
            OnDeactivation(activeScene.name.Equals(m_sceneName));
        }


        /// <summary>
        /// Stops with no status change when deactivation threw. Otherwise it assigns the
        /// genuine-check result through the property, which runs ProcessStatus before any scene
        /// reload.
        /// </summary>
        private void OnDeactivation(bool killProgram)
        {
            if (!TryLicenseDeactivation())
            {
                return;
            }
            LicenseStatus = LexActivator.IsLicenseGenuine();
            if (killProgram)
            {
                OnLoadingLicenseScene?.Invoke();
                SceneManager.sceneLoaded += OnLicenseSceneReloaded;
                SceneManager.LoadSceneAsync(0);
            }
        }

        /// <summary>
        /// Deactivates only a locally valid license. An invalid one counts as success with LA_OK
        /// recorded. Failures store the error code in m_tryDeactivationResult, and throwError
        /// decides whether OnLicenseErrorCatch hears about them.
        /// </summary>
        private bool TryLicenseDeactivation(bool throwError = true)
        {
            try
            {
                if (LexActivator.IsLicenseValid() == LA_OK)
                {
                    Debug.Log("[LICENSE] Trying to deactivate license");
                    LexActivator.DeactivateLicense();
                }

                m_tryDeactivationResult = LA_OK;
                return true;
            }
            catch (LexActivatorException e)
            {
                Console.WriteLine(e);
                m_tryDeactivationResult = e.Code;
                if (throwError)
                {
                    OnLicenseErrorCatch?.Invoke(e);
                }

                return false;
            }
        }

        private int m_tryDeactivationResult = LexStatusCodes.LA_OK;

        /// <summary>
        /// Runs once after scene 0 loads following a deactivation: it unsubscribes itself, then
        /// re-checks the license and waits for the server as at startup.
        /// </summary>
        void OnLicenseSceneReloaded(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= OnLicenseSceneReloaded;
            // Check license state
            IsLicenseGenuine();
            StartCoroutine(WaitForServerResponse());
        }

        /// <summary>
        /// Activates a new key. A different previously stored key is deactivated first, and only a
        /// deactivation-limit failure aborts the switch. Non-network activation errors are routed
        /// at once. LA_E_INET is only recorded so the server wait can still override it.
        /// </summary>
        private IEnumerator ProcessLicenseKey(string licenseKey)
        {
            licenseKey = licenseKey.Trim();
            if (licenseKey.IsNullOrEmpty())
            {
                Debug.LogError("[LICENSE]Trying to activate an empty license key");
                yield break;
            }
            if (LicenseKey != licenseKey)
            {
                // Attempt deactivation for the previous userKey
                if (!TryLicenseDeactivation(false) && m_tryDeactivationResult == LexStatusCodes.LA_E_DEACTIVATION_LIMIT)
                {
                    // Written to the field so ProcessStatus does not run. The UI is then shown
                    // explicitly with forceUpdateProperties set.
                    m_licenseStatus = m_tryDeactivationResult;
                    TrialActivated = false;
                    UpdateLicenseProperties();
                    ShowLicenseUi(m_tryDeactivationResult, true);
                    OnLicenseErrorCatch?.Invoke(new LexActivatorException(m_tryDeactivationResult));
                    yield break;
                }
            }

            LicenseKey = licenseKey;
            LexActivator.SetLicenseKey(licenseKey);
            // Clears the single automatic LA_FAIL retry before activating, so a failing key cannot
            // loop back through UpdateLicenseProperties.
            m_canRetryLicenseActivation = false;
            try
            {
                if (!m_hasSetServerCallbackOnce)
                {
                    LexActivator.SetLicenseCallback(LicenseCallback);
                }
                // The returned code is only recorded here. Routing happens after
                // WaitForServerResponse below.
                CheckForLocalStatus(LexActivator.ActivateLicense());
            }
            catch (LexActivatorException exception)
            {
                Debug.Log("[LICENSE] Error caught on Activation try : " + exception.Message +
                          $". Code of error is {exception.Code}");
                if (exception.Code != LA_E_INET)
                {
                    // Goes through the property so ProcessStatus shows the matching UI. yield
                    // break skips the server wait for these errors.
                    LicenseStatus = exception.Code;
                    yield break;
                }
                Debug.LogError("[LICENSE][LOCAL_CHECK] LA_E_INET error on local check. Waiting on server response before displaying error.");
                m_licenseStatus = exception.Code;
            }
            yield return WaitForServerResponse();
        }

        /// <summary>
        /// Logs the code, stores it without routing and refreshes the derived properties. The
        /// grace-period, trial-expired, activation-limit and authentication cases are stored
        /// without a log line.
        /// </summary>
        private void CheckForLocalStatus(int status)
        {
            switch (status)
            {
                case LexStatusCodes.LA_OK:
                    Debug.Log("[LICENSE] Locally OK");
                    break;
                case LexStatusCodes.LA_GRACE_PERIOD_OVER:
                case LexStatusCodes.LA_TRIAL_EXPIRED:
                case LexStatusCodes.LA_E_ACTIVATION_LIMIT:
                case LexStatusCodes.LA_E_AUTHENTICATION_FAILED:
                    break;
                case LexStatusCodes.LA_FAIL:
                    Debug.Log("[LICENSE] Locally Failed");
                    break;
                case LexStatusCodes.LA_EXPIRED:
                    Debug.Log("[LICENSE] Locally Expired");
                    break;
                case LexStatusCodes.LA_SUSPENDED:
                    Debug.Log("[LICENSE] Locally Suspended");
                    break;
                case LexStatusCodes.LA_E_REVOKED:
                    Debug.Log("[LICENSE] Locally Revoked");
                    break;
                case LexStatusCodes.LA_E_INET:
                    Debug.Log("[LICENSE] Locally failed internet connection");
                    break;
                default:
                    Debug.Log($"[LICENSE] Unhandled status : code is {status}");
                    break;
            }
            m_licenseStatus = status;
            UpdateLicenseProperties();
        }

        /// <summary>
        /// Clears the callback flag before the check, so only a callback arriving after this call
        /// ends the next wait. Exceptions are routed immediately through the property, while normal
        /// results wait for the server.
        /// </summary>
        void IsLicenseGenuine()
        {
            m_responseReceivedFromServer = false;
            try
            {
                if (!m_hasSetServerCallbackOnce)
                {
                    LexActivator.SetLicenseCallback(LicenseCallback);
                }
                CheckForLocalStatus(LexActivator.IsLicenseGenuine());
            }
            catch (LexActivatorException e)
            {
                Debug.LogError("[LICENSE] Error caught on IsGenuine check : " + e.Message);
                LicenseStatus = e.Code;
            }
        }

        /// <summary>
        /// Loads the main scene additively and then unloads the license scene. It does nothing when
        /// the main scene is already active, and raises LA_E_PRODUCT_DATA when the scene is not in
        /// the build (negative build index).
        /// </summary>
        void SwitchToMainScene()
        {
            if (SceneManager.GetActiveScene().name == m_sceneName)
            {
                return;
            }
            if (SceneUtility.GetBuildIndexByScenePath(m_sceneName) < 0)
            {
                Debug.LogError("[LICENSE] The main scene to open wasn't found in this build. This may be an error on the license key given or in the build made. The searched scene's name is "+m_sceneName+" ");
                OnLicenseErrorCatch?.Invoke(new LexActivatorException(LexStatusCodes.LA_E_PRODUCT_DATA));
                return;
            }
            OnLoadingMainScene?.Invoke();
            SceneManager.LoadSceneAsync(m_sceneName, LoadSceneMode.Additive);
            SceneManager.sceneLoaded += UnloadLicenseScene;
        }

        /// <summary>
        /// Triggered by the first scene load after the additive request. It unsubscribes itself and
        /// unloads the scene named "LicenseScene".
        /// </summary>
        private void UnloadLicenseScene(Scene arg0, LoadSceneMode loadSceneMode)
        {
            SceneManager.sceneLoaded -= UnloadLicenseScene;
            SceneManager.UnloadSceneAsync("LicenseScene");
            SceneManager.sceneUnloaded += LicenseSceneUnloaded;
        }

        private void LicenseSceneUnloaded(Scene arg0)
        {
            SceneManager.sceneUnloaded -= LicenseSceneUnloaded;
            OnLicenseSceneUnloaded();
        }


        /// <summary>
        /// Creates the UI if needed and passes it the status. If the prefab is missing it only logs
        /// an error.
        /// </summary>
        private void ShowLicenseUi(int status, bool forceUpdateProperties = false)
        {
            InstantiateLicenseUi();
            if (!m_instanceOfLicenseUi)
            {
                string message = "[LICENSE] Error while instantiating license UI";
                DebugUtil.Log(LogType.Error, message, null);
                return;
            }
            m_instanceOfLicenseUi.Initialize(status, forceUpdateProperties);
        }

        /// <summary>
        /// Creates at most one UI: nothing happens when no prefab is assigned or an instance
        /// already exists.
        /// </summary>
        void InstantiateLicenseUi()
        {
            if (!m_licenseUiPrefab || m_instanceOfLicenseUi)
            {
                return;
            }
            m_instanceOfLicenseUi = Instantiate(m_licenseUiPrefab).GetComponent<LicensingConfigurationBehaviour>();
        }

        void DestroyLicenseUi()
        {
            if (m_instanceOfLicenseUi)
            {
                Destroy(m_instanceOfLicenseUi.gameObject); 
            }
            m_instanceOfLicenseUi = null;
        }


        /// <summary>
        /// Registered with LexActivator as the server callback. It only records the status and
        /// raises the flag, and WaitForServerResponse performs the routing on its next poll.
        /// </summary>
        public void LicenseCallback(uint status)
        {
            m_licenseStatus = (int) status;
            m_responseReceivedFromServer = true;
            Debug.Log($"[LICENSE] Callback received with status = {status}");
        }

        private void GetLicenseStatusAfterServerUpdate()
        {
            m_licenseStatus = LexActivator.IsLicenseGenuine();
            m_responseReceivedFromServer = true;
            Debug.Log($"[LICENSE] IsLicenseGenuine status = {m_licenseStatus}");
        }


        /// <summary>
        /// Refreshes LicenseKey, falling back to an empty string on error. For usable or
        /// recoverable statuses it also reads the display name and expiry. On LA_FAIL with a stored
        /// key it triggers the one allowed reactivation, for example a stored key whose activation
        /// failed locally at startup.
        /// </summary>
        private void UpdateLicenseProperties()
        {
            try
            {
                LicenseKey = LexActivator.GetLicenseKey();
            }
            catch (Exception e)
            {
                Debug.LogError("[LICENSE] Error while trying to get license key : "+e.Message);
                LicenseKey = "";
            }

            // Reads the property, so callers must store the status before calling. Errors in
            // either read are logged and leave the previous value in place.
            if(LicenseStatus == LexStatusCodes.LA_OK 
               || LicenseStatus == LexStatusCodes.LA_EXPIRED
               || LicenseStatus == LexStatusCodes.LA_SUSPENDED
               || LicenseStatus == LexStatusCodes.LA_E_INET
               || LicenseStatus == LexStatusCodes.LA_E_DEACTIVATION_LIMIT)
            {
                try
                {
                    ProductVersionDisplayedName = LexActivator.GetProductVersionDisplayName();
                }
                catch (Exception e)
                {
                    Debug.LogError("[LICENSE] "+e.Message);
                }

                try
                {
                    ExpiryDateTimeStampsInSecondsFormat = LexActivator.GetLicenseExpiryDate();
                }
                catch (Exception e)
                {
                    Debug.LogError("[LICENSE] "+e.Message);
                }
            }
            else if (LicenseStatus == LexStatusCodes.LA_FAIL && !LicenseKey.IsNullOrEmpty() && m_canRetryLicenseActivation)
            {
                m_canRetryLicenseActivation = false;
                ActivateLicense(LicenseKey);
            }
        }

        /// <summary>
        /// Central router for LicenseStatus. It resets TrialActivated, refreshes properties and
        /// acts per code. Except for LA_FAIL, every case ends by clearing the callback flag and
        /// raising OnLicenseStatusUpdated.
        /// </summary>
        private void ProcessStatus()
        {
            TrialActivated = false;
            UpdateLicenseProperties();
            switch (LicenseStatus)
            {
                case LexStatusCodes.LA_SUSPENDED:
                    Debug.Log("[LICENSE] The license has been suspended.");
                    ShowLicenseUi(LicenseStatus);
                    break;
                case LexStatusCodes.LA_E_REVOKED:
                    Debug.Log("[LICENSE] The license has been revoked.");
                    ShowLicenseUi(LicenseStatus);
                    break;
                case LicenseGlobalManager.LICENSE_TRIAL_OK:
                    TrialActivated = true;
                    Debug.Log("[LICENSE] The license status is TRIAL_OK.");
                    SwitchToMainScene();
                    break;
                case LexStatusCodes.LA_OK:
                    Debug.Log("[LICENSE] The license status is OK.");
                    // A valid license also activates the product trial when the product has a
                    // trial policy, before loading the main scene.
                    ForceActivateTrialIfNotActivated();
                    SwitchToMainScene();
                    break;
                case LexStatusCodes.LA_FAIL:
                    Debug.Log("[LICENSE] Failing to activate license. No license detected probably.");
                    // LA_FAIL returns early without the notification below. IsTrialGenuine either
                    // sets a new status, which runs ProcessStatus again, or notifies listeners
                    // itself. This reads m_selectedProduct directly, unlike
                    // InitializeDependingOnProduct, which checks it for null.
                    if (m_selectedProduct.HasTrialPolicy)
                    {
                        IsTrialGenuine();
                        return;
                    }
                    ShowLicenseUi(LicenseStatus);
                    return;
                case LexStatusCodes.LA_EXPIRED:
                    Debug.Log("[LICENSE] License is expired.");
                    ShowLicenseUi(LicenseStatus);
                    break;
                case LexStatusCodes.LA_E_ACTIVATION_NOT_FOUND:
                    Debug.Log("[LICENSE] Failing to activate license. Activation not found.");
                    ShowLicenseUi(LicenseStatus);
                    break;
                case LexStatusCodes.LA_E_LICENSE_KEY:
                    Debug.Log("[LICENSE] Failing to activate license. Activation not found.");
                    ShowLicenseUi(LicenseStatus);
                    break;
                case LexStatusCodes.LA_E_SERVER:
                    Debug.Log("[LICENSE] Failing to communicate with the server. Server error.");
                    // Server and network errors fall back to the locally cached validity instead
                    // of showing an error straight away.
                    HandleOfflineConnection();
                    break;
                case LexStatusCodes.LA_E_INET:
                    Debug.Log("[LICENSE] Failing to communicate with the server. No internet connection.");
                    HandleOfflineConnection();
                    break;
                case LexStatusCodes.LA_E_DEACTIVATION_LIMIT:
                    Debug.Log("[LICENSE] Deactivation limit reached. Can't deactivate the license anymore.");
                    ShowLicenseUi(LicenseStatus);
                    break;
                case LexStatusCodes.LA_E_TRIAL_NOT_ALLOWED:
                case LexStatusCodes.LA_E_TRIAL_ACTIVATION_LIMIT:
                    ShowLicenseUi(LicenseStatus); 
                    break;
                case LexStatusCodes.LA_E_ACTIVATION_LIMIT:
                    Debug.Log("[LICENSE] Activation limit reached. Can't activate license");
                    ShowLicenseUi(LicenseStatus);
                    break;
                default:
                    Debug.LogError("[LICENSE] Status is "+LicenseStatus+" and is not yet implemented.");
                    ShowLicenseUi(LicenseStatus);
                    break;
            }

            m_responseReceivedFromServer = false;
            OnLicenseStatusUpdated?.Invoke();
        }
        
        /// <summary>
        /// Shows the UI when the local check also fails. Any other local code replaces the status
        /// and is routed again, so, for example, a locally LA_OK license while offline still
        /// reaches the main scene.
        /// </summary>
        private void HandleOfflineConnection()
        {
            var localLicenseValidity = LexActivator.IsLicenseValid();
            if (localLicenseValidity == LA_FAIL)
            {
                ShowLicenseUi(LicenseStatus);
            }
            else if (localLicenseValidity == LexStatusCodes.LA_E_INET)
            {
                Debug.LogError("[LICENSE] The local check for license's validity returned an internet connection error. This seems off.");
                ShowLicenseUi(localLicenseValidity);
            }
            else
            {
                CheckForLocalStatus(localLicenseValidity);
                ProcessStatus();
            }
        }

        /// <summary>
        /// Calls ActivateTrial when the trial check returns a state other than OK, not allowed,
        /// expired or activation limit. If the check throws, it still tries ActivateTrial and only
        /// logs a second failure to the console.
        /// </summary>
        private void ForceActivateTrialIfNotActivated()
        {
            if (!m_selectedProduct.HasTrialPolicy)
            {
                return;
            }
            if (m_licenseStatus == LexStatusCodes.LA_E_LICENSE_KEY)
            {
                return;
            }

            try
            {
                switch (LexActivator.IsTrialGenuine())
                {
                    case LexStatusCodes.LA_OK:
                    case LexStatusCodes.LA_E_TRIAL_NOT_ALLOWED:
                    case LexStatusCodes.LA_TRIAL_EXPIRED:
                    case LexStatusCodes.LA_E_TRIAL_ACTIVATION_LIMIT:
                        break;
                    default:
                        // The user didn't try the trial yet or the check failed:
                        // try to activate the trial anyway
                        Debug.Log("LicenseGlobalManager :: Valid licenseKey : also activating trial");
                        LexActivator.ActivateTrial();
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // This activates a local trial
                try
                {
                    LexActivator.ActivateTrial();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Maps the trial state to a status. OK becomes LICENSE_TRIAL_OK and expired stays expired,
        /// both routed through the property. Any other result is stored and shown as
        /// LICENSE_SHOW_TRIAL with a manual status notification.
        /// </summary>
        private void IsTrialGenuine()
        {
            if (!m_selectedProduct.HasTrialPolicy)
            {
                return;
            }

            // Stays -1 when the check throws but the fallback ActivateTrial succeeds, so that case
            // ends on the show-trial UI. A second exception forces LA_TRIAL_EXPIRED.
            int response = -1;
            try
            {
                response = LexActivator.IsTrialGenuine();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                try
                {
                    LexActivator.ActivateTrial();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    response = LexStatusCodes.LA_TRIAL_EXPIRED;
                }
            }
            if (response == LA_OK)
            {
                LicenseStatus = LICENSE_TRIAL_OK;
                return;
            }
            if (response == LexStatusCodes.LA_TRIAL_EXPIRED)
            {
                LicenseStatus = response;
                return;
            }
            m_licenseStatus = LICENSE_SHOW_TRIAL;
            ShowLicenseUi(LICENSE_SHOW_TRIAL);
            
            m_responseReceivedFromServer = false;
            OnLicenseStatusUpdated?.Invoke();
        }

        /// <summary>
        /// Public trial activation: OK is turned into LICENSE_TRIAL_OK, and every other code is
        /// assigned as returned, so ProcessStatus picks the UI. Products without a trial policy do
        /// nothing.
        /// </summary>
        public void ActivateTrial()
        {
            if (!m_selectedProduct.HasTrialPolicy)
            {
                return;
            }
            int response = LexActivator.ActivateTrial();
            if (response == LA_OK)
            {
                LicenseStatus = LICENSE_TRIAL_OK;
                return;
            }
            if (LexStatusCodes.LA_TRIAL_EXPIRED == response)
            {
                LicenseStatus = response;
                return;
            }

            LicenseStatus = response;
        }
        
        /// <summary>
        /// Lets a UI created outside this class register itself. A different existing instance is
        /// destroyed first, so only one remains tracked.
        /// </summary>
        public void SetCurrentInstanceOfUi(LicensingConfigurationBehaviour currentUi)
        {
            // May have already an instance of a license Ui. 
            // Needs to destroy it
            if (m_instanceOfLicenseUi && m_instanceOfLicenseUi != currentUi)
            {
                DestroyLicenseUi(); 
            }
            m_instanceOfLicenseUi = currentUi;
        }
        
        /// <summary>
        /// Removes the handlers added by this class, then releases a hosted-floating token so the
        /// seat is returned when the manager goes away.
        /// </summary>
        private void OnDestroy() 
        {
            SceneManager.sceneLoaded -= OnLicenseSceneReloaded;
            OnLicenseStatusUpdated -= UpdateLicenseFeaturesManager;
            CancelInvoke();
            ReleaseToken();
        }

        /// <summary>
        /// Errors are logged and never propagate, so destruction continues even when the license
        /// type cannot be read.
        /// </summary>
        private void ReleaseToken()
        {
            try
            {
                if (LexActivator.GetLicenseType().Equals(HOSTED_FLOATING_LICENSE_NAME))
                {
                    try
                    {
                        Debug.Log("[LICENSE] Trying to release floating token");
                        LexActivator.DeactivateLicense();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("[LICENSE] Error OnDestroy :: Can't release hosted-floating license. Message is " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[LICENSE] Error OnDestroy :: Can't get license type. Message is " + e.Message);
            }
            
        }

        
        /// <returns>True if a .lic was found and attempted parse</returns>
        private bool SearchForLicFileAndTryActivate()
        {
            // Application.dataPath's parent is the folder holding the executable in a standalone
            // build. The search covers only that folder's files, not subfolders.
            DirectoryInfo dataDir = new DirectoryInfo(Application.dataPath);
            string exeFolderPath = dataDir.Parent?.FullName;
            if (exeFolderPath.IsNullOrEmpty())
            {
                Debug.LogError("[LIC_FILE] Couldn't find exeFolder Path. Can't reach .lic file.");
                return false;
            }
            
            DirectoryInfo parentDirectoryInfo = new DirectoryInfo(exeFolderPath);
            // Uses the first .lic file in enumeration order. An unreadable or empty first match
            // stops the search instead of trying other .lic files.
            foreach (var file in parentDirectoryInfo.GetFiles())
            {
                if (file.Is(ExtensionUtil.LIC))
                {
                    var contentOfLicFile = ReadLicFile(file);
                    if (contentOfLicFile.IsNullOrEmpty())
                    {
                        Debug.LogError("[LIC_FILE] Couldn't read lic file at " + file.FullName);
                        return false;
                    }

                    m_licFileParsedValue = contentOfLicFile;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the whole file text, or null when reading throws. An exception from opening the
        /// file is not caught here.
        /// </summary>
        private String ReadLicFile(FileInfo file)
        {
            using (StreamReader sr = new StreamReader(file.FullName))
            {
                try
                {
                    return sr.ReadToEnd();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    return null;
                }
            }
        }
        
        #region Metrics



        /// <summary>
        /// Skipped when LicenseMetrics.CanUpdateMetrics is false. Increments run on a thread-pool
        /// task, unlike decrement and reset, which run on the caller's thread.
        /// </summary>
        public void UnitIncrementMetrics(LicenseMetrics.Metrics metric)
        {
            if (!LicenseMetrics.CanUpdateMetrics)
            {
                return;
            }
            Task.Run(() =>
            {
                m_licenseMetrics?.UnitIncrementMetrics(metric);
            });
        }

        public void UnitDecrementMetrics(LicenseMetrics.Metrics metric)
        {
            if (!LicenseMetrics.CanUpdateMetrics)
            {
                return;
            }
            m_licenseMetrics?.UnitDecrementMetrics(metric);
        }

        public void ResetMetrics(LicenseMetrics.Metrics metric)
        {
            if (!LicenseMetrics.CanUpdateMetrics)
            {
                return;
            }
            m_licenseMetrics?.ResetMetrics(metric);
        }

        /// <returns>-1 if unreachable</returns>
        public int GetMeterAttributeTotalValue(LicenseMetrics.Metrics metric)
        {
            // Returns -1 both when metrics are disabled and when no LicenseMetrics instance exists
            // yet, which is the case before Start runs.
            if (!LicenseMetrics.CanUpdateMetrics || m_licenseMetrics == null)
            {
                return -1;
            }
            return m_licenseMetrics.GetMeterAttributeTotalValue(metric);
        }
        #endregion
        /// <summary>
        /// Static, instance-independent activation: it configures product data and id with
        /// LA_IN_MEMORY permissions, sets the given key and calls ActivateLicense. It does not
        /// touch the manager's status, callback or scenes, and exceptions from LexActivator
        /// propagate to the caller.
        /// </summary>
        public static bool Activate([NotNull] Product product, [CanBeNull] string licContent) {
            SetProductData(product.Data);
            SetProductId(product.Id, PermissionFlags.LA_IN_MEMORY);
            SetLicenseKey(licContent);
            return LexActivator.ActivateLicense() != LA_OK;
        }
    }
}
