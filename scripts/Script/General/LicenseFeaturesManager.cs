/*
 * Reads the licensed feature flags from the licensing library into one serialized boolean per
 * feature and exposes them read-only. Initialize runs ProcessLicenseFeatures once and marks the
 * manager initialized. ProcessLicenseFeatures does nothing unless the global license status is
 * Found; otherwise it queries each feature by its enum name and grants it when the flag is enabled
 * or a trial is active. Reading the flags notifies no one, so ApplyLicenseFeatures must be called
 * afterwards to raise OnFeaturesChanged. NotificationForNonExistenceOfGestion3DModelsFlag shows a
 * timed notice when 3D-model management is not licensed, deferring it until initial loading ends.
 */
using Cryptlex;
using Script.Licensing.Cryptlex;
using Script.Util;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Script.General
{
    [Serializable]
    public class LicenseFeaturesManager : VSGenericManager
    {
        /// <summary>
        /// If this changes, don't forget to update the arrays in IsProductFreeFeature, IsBundleFeature and IsPremiumFeature in LicenseGlobalManager.cs
        /// Also has to be equal to strings passed in Cryptlex dashboard
        /// </summary>
        public enum AvailableFeatures
        {
            /// <summary>
            /// HasFlag passes each member's name as text to the licensing lookup through ToString,
            /// so renaming a member changes which flag is queried.
            /// </summary>
            VR,
            Desktop,
            VRLearning,
            Import,
            Dosimetry,
            Gestion3DModels,
            API_COM,
            Segmentation,
            Formation
        }

        /// <summary>
        /// Every flag defaults to false and stays false when the license status is not Found,
        /// because ProcessLicenseFeatures returns before touching any of them.
        /// </summary>
        [SerializeField] private bool m_vrFlag = false;
        [SerializeField] private bool m_desktopFlag = false;
        [SerializeField] private bool m_vrLearning = false;
        [SerializeField] private bool m_import3dModels = false;
        [SerializeField] private bool m_dosimetryFlag = false;
        [SerializeField] private bool m_gestion3dModels = false;
        [SerializeField] private bool m_apiFlag = false;
        [SerializeField] private bool m_segmentation = false;
        [SerializeField] private bool m_formation = false;

        public bool VrFlag => m_vrFlag;
        public bool DesktopFlag => m_desktopFlag;
        public bool VrLearningFlag => m_vrLearning;
        public bool DosimetryFlag => m_dosimetryFlag;
        public bool Import3DModelsFlag => m_import3dModels;
        public bool Gestion3DModelsFlag => m_gestion3dModels;
        public bool APIFlag => m_apiFlag;
        public bool SegmentationFlag => m_segmentation;
        public bool FormationFlag => m_formation;

        /// <summary>
        /// Neither Initialize nor ProcessLicenseFeatures raises this; only ApplyLicenseFeatures
        /// invokes it.
        /// </summary>
        public UnityEvent OnFeaturesChanged = new UnityEvent();

        public override void Initialize()
        {
            ProcessLicenseFeatures();

            // Set even when the license was not found and every flag stayed false.
            Initialized = true;
        }

        public override void Destroy()
        {
        }

        private bool HasFlag(AvailableFeatures feature)
        {
            bool flagFound;
            try
            {
                // The lookup key is the enum member name; for example, AvailableFeatures.API_COM
                // queries "API_COM".
                var vrVersionFeatureFlag = LexActivator.GetProductVersionFeatureFlag(feature.ToString());
                // A null result and a disabled flag both count as the feature being absent.
                flagFound = vrVersionFeatureFlag != null ? vrVersionFeatureFlag.Enabled : false;
            }
            catch (Exception e)
            {
                // Any exception from the lookup is logged with the current license status and
                // turned into false, so HasFlag itself does not throw.
                flagFound = false;
                Debug.LogError($"[LicenseFeaturesManager] HasFlag check :: Couldn't get Flag for feature {feature.ToString()}. " +
                    $"LicenseStatus is {LicenseGlobalManager.Instance.LicenseStatus}. Error caught is : {e.Message}");
            }

            return flagFound;
        }

        public void ProcessLicenseFeatures()
        {
            if (LicenseGlobalManager.Instance.LicenseStatus != LicenseStatus.Found)
            {
                return;
            }

            // Each feature has its own try block, so a throw while reading one still lets the
            // others be processed. The failed feature keeps its previous value.
            try
            {
                bool desktopFlag = HasFlag(AvailableFeatures.Desktop);
                // An active trial grants the feature whatever the license flag says; for example,
                // a trial with no Desktop flag still yields true.
                m_desktopFlag = desktopFlag || LicenseGlobalManager.Instance.TrialActivated;
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, $"LicenseFeaturesManager :: Couldn't get Desktop Flag :: {e}");
            }

            try
            {
                bool vrFlag = HasFlag(AvailableFeatures.VR);
                m_vrFlag = vrFlag || LicenseGlobalManager.Instance.TrialActivated;
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, $"LicenseFeaturesManager :: Couldn't get VR Flag :: {e}");
            }

            try
            {
                bool vrLearning = HasFlag(AvailableFeatures.VRLearning);
                m_vrLearning = vrLearning || LicenseGlobalManager.Instance.TrialActivated;
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, $"LicenseFeaturesManager :: Couldn't get VRLearning Flag :: {e}");
            }

            try
            {
                bool import3dModels = HasFlag(AvailableFeatures.Import);
                m_import3dModels = import3dModels || LicenseGlobalManager.Instance.TrialActivated;
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, $"LicenseFeaturesManager :: Couldn't get Import Flag :: {e}");
            }

            try
            {
                bool dosimetry = HasFlag(AvailableFeatures.Dosimetry);
                m_dosimetryFlag = dosimetry || LicenseGlobalManager.Instance.TrialActivated;
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, $"LicenseFeaturesManager :: Couldn't get Dosimetry Flag :: {e}");
            }
            try
            {
                bool gestion3dModels = HasFlag(AvailableFeatures.Gestion3DModels);
                m_gestion3dModels = gestion3dModels || LicenseGlobalManager.Instance.TrialActivated;
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, $"LicenseFeaturesManager :: Couldn't get Gestion3DModels Flag :: {e}");
            }
            try
            {
                bool apiFlag = HasFlag(AvailableFeatures.API_COM);
                m_apiFlag = apiFlag || LicenseGlobalManager.Instance.TrialActivated;
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, $"LicenseFeaturesManager :: Couldn't get API Flag :: {e}");
            }

            try
            {
                bool segmentation = HasFlag(AvailableFeatures.Segmentation);
                m_segmentation = segmentation || LicenseGlobalManager.Instance.TrialActivated;
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, $"LicenseFeaturesManager :: Couldn't get Segmentation Flag :: {e}");
            }

            try
            {
                bool formationFlag = HasFlag(AvailableFeatures.Formation);
                m_formation = formationFlag || LicenseGlobalManager.Instance.TrialActivated;
            }
            catch (Exception e)
            {
                DebugUtil.Log(LogType.Error, $"LicenseFeaturesManager :: Couldn't get Formation Flag :: {e}");
            }
        }

        /// <summary>
        /// Kept separate from ProcessLicenseFeatures so that callers decide when listeners react to
        /// refreshed flags.
        /// </summary>
        public void ApplyLicenseFeatures()
        {
            // Call all subscribed events
            OnFeaturesChanged?.Invoke();
        }

        /// <summary>
        /// Returns true when the feature is missing, after arranging the notice, and false when it
        /// is licensed. Callers can use the result to stop an action.
        /// </summary>
        public bool NotificationForNonExistenceOfGestion3DModelsFlag()
        {
            if (!m_gestion3dModels)
            {
                string notificationMessage = LocalizationUtil.GetLocalizedString("Infobulle Nova", "NoGestion3DModelsLicense");
                // Before initial loading ends, the notice is queued on OnEndInitialLoadingAction
                // instead of being shown. The message is localized now and captured by the lambda.
                // Each call during that phase adds another handler.
                if (LaunchingBehaviour.InitialLoadingEnded)
                {
                    NotificationManager.Get().CreateTemporaryNotification(notificationMessage, 6);
                }
                else
                {
                    LaunchingBehaviour.OnEndInitialLoadingAction += () => { NotificationManager.Get().CreateTemporaryNotification(notificationMessage, 6); };
                }

                return true;
            }

            return false;
        }
    }
}
