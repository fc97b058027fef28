/*
 * Vignette for one shared folder in the 3D library. Its target object is read as ISharedFolders,
 * and every frame the up-to-date and needs-update icons, the read/write rights tag and the folder
 * label are refreshed from it. RefreshInfo and SetStatutIcons can instead queue the same work on
 * the main thread through GlobalManager. The vignette cannot delete its folder, and it holds a
 * reference to the displayed copy that the menu instantiated from it.
 */
using Script.General.Managers;
using Script.Interfaces;
using Script.Interfaces.Adapters;
using Script.IHM.SharedFolders;
using Script.AbstractClasses;
using UnityEngine;
using UnityEngine.Serialization;

namespace Script.Library3d
{
    public class Library3dPartageVignette : ViewportVignettes
    {
        #region Public variables

        [SerializeField] private GameObject m_iconStatutAJourGO;
        [SerializeField] private GameObject m_iconStatutMettreAJourGO;
        [SerializeField] private RectTransform m_vignetteContainer;
        [SerializeField] private ContainerSharedFolderReadWriteRights m_containerSharedFolderReadWriteRights;

        #endregion

        #region Accessors

        /// <summary>
        /// These casts throw InvalidCastException when RefInPool, TargetObject or the menu hold
        /// another type.
        /// </summary>
        public Library3dPartageVignette RefPoolLibrary3dSharedModelsVignette => (Library3dPartageVignette)RefInPool;
        public ISharedFolders RefSharedFolders => (ISharedFolders)TargetObject;
        private Library3dPartageMenu m_myMenuImplementationLibrary3dPartageMenu => (Library3dPartageMenu)m_menu;
        public RectTransform VignetteContainer => m_vignetteContainer;

        #endregion

        #region Private variables

        private Library3dPartageVignette m_realVignetteInstance;

        #endregion

        #region Unity methods

        /// <summary>
        /// Reads TargetObject every frame, so it must be set before the first Update.
        /// </summary>
        private void Update()
        {
            SetStatutIcons(RefSharedFolders.GetStatutIsAJour());
            UpdateTagReadWriteRights();
            
            SetLabelName(RefSharedFolders.GetUserOverridenFolderName());
        }

        #endregion

        #region Private methods

        /// <summary>
        /// With isAsync true, nothing changes now; the toggle is queued on the main thread through
        /// SetStatutIconsFromGlobal, which does the same work.
        /// </summary>
        private void SetStatutIcons(bool isAJour, bool isAsync = false)
        {
            if (isAsync)
            {
                GlobalManager.Instance.ExecuteOnMainThread(() => SetStatutIconsFromGlobal(isAJour));
                return;
            }
            // Exactly one of the two icons is active at a time.
            m_iconStatutAJourGO.SetActive(isAJour);
            m_iconStatutMettreAJourGO.SetActive(!isAJour);
        }

        public void SetStatutIconsFromGlobal(bool isAJour)
        {
            m_iconStatutAJourGO.SetActive(isAJour);
            m_iconStatutMettreAJourGO.SetActive(!isAJour);
        }

        private void UpdateTagReadWriteRights()
        {
            if (RefSharedFolders.CanIEditIt())
            {
                m_containerSharedFolderReadWriteRights.HaveWriteRights();
            }
            else
            {
                m_containerSharedFolderReadWriteRights.HaveReadOnlyRights();
            }
        }

        #endregion

        #region Public methods
        
        /// <summary>
        /// The async path queues label and icons as one action; newInfo is captured and read only
        /// when that action runs.
        /// </summary>
        public void RefreshInfo(ISharedFolders newInfo, bool isAsync = false)
        {
            if (isAsync)
            {
                GlobalManager.Instance.ExecuteOnMainThread(() =>
                {
                    SetLabelName(newInfo.GetUserOverridenFolderName());
                    SetStatutIcons(newInfo.GetStatutIsAJour());
                });
                return;
            }
            SetLabelName(newInfo.GetUserOverridenFolderName());
            SetStatutIcons(newInfo.GetStatutIsAJour());
        }

        /// <summary>
        /// Deletion only logs an error; shared folders are not removed from their vignette.
        /// </summary>
        public override void ConfirmDeleteTarget()
        {
            Debug.LogError("[VignetteShared] It shouldn't be possible to destroy this by vignette.");
        }

        /// <summary>
        /// Library3dPartageMenu calls this on the source vignette to point at the copy it
        /// instantiated.
        /// </summary>
        public void SetRealInstance(Library3dPartageVignette vignetteInstance)
        {
            m_realVignetteInstance = vignetteInstance;
        }

        public Library3dPartageVignette GetRealInstance()
        {
            return m_realVignetteInstance;
        }

        #endregion
    }
}
