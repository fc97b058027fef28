/*
 * Vignette for one shared folder. The folder is stored as TargetObject through SetFolder, and
 * every other member reads it back through RefSharedFolders. Update polls it each frame for edit
 * rights and display name, and RefreshInfo copies its name and up-to-date state onto the label and
 * two status icons. The protected overrides feed its directory, resource file and 3D model list to
 * RefreshPartageVignettes. Work started off the main thread is posted through
 * GlobalManager.ExecuteOnMainThread before it touches any Unity object.
 */
#region

using System.Collections.Generic;
using System.IO;
using Script._3DModelDisplay.VsImportItem;
using Script.AbstractClasses;
using Script.General.Managers;
using Script.Interfaces.Adapters;
using Script.IHM.SharedFolders;
using Script.Library3d;
using UnityEngine;

#endregion

namespace Script.Formation.IHM
{
    public class
        FormationPartageVignette : RefreshPartageVignettes
    {
        /// <summary>
        /// Exactly one of these two icons is active: the first when the folder is up to date, the
        /// second otherwise.
        /// </summary>
        [SerializeField] GameObject m_iconStatutAJourGO;
        [SerializeField] GameObject m_iconStatutMettreAJourGO;

        [SerializeField] RectTransform m_vignetteContainer;
        
        [SerializeField] ContainerSharedFolderReadWriteRights m_containerSharedFolderReadWriteRights;

        /// <summary>
        /// Set and read only through SetRealInstance and GetRealInstance.
        /// </summary>
        private FormationPartageVignette m_realVignetteInstance;

        public FormationPartageVignette RefPoolFormationSharedModelsVignette => (FormationPartageVignette) RefInPool;

        public ISharedFolders RefSharedFolders => (ISharedFolders) TargetObject;

        FormationMenu m_myMenuImplementationFormationPartageMenu => (FormationMenu) m_menu;
        public RectTransform VignetteContainer => m_vignetteContainer;

        /// <summary>
        /// Runs every frame, so the folder must be set through SetFolder before the vignette is
        /// active; a null or non-ISharedFolders TargetObject makes these calls throw.
        /// </summary>
        private void Update()
        {
            UpdateTagReadWriteRights();
            //For now, it won't be possible to edit the direct vignette text.
            SetLabelName(RefSharedFolders.GetUserOverridenFolderName());
        }


        /// <summary>
        /// With isAsync the change is queued through ExecuteOnMainThread, because Unity objects may
        /// only be changed on the main thread; without it, the icons change at once.
        /// </summary>
        private void SetStatutIcons(bool isAJour, bool isAsync = false)
        {
            if (isAsync)
            {
                GlobalManager.Instance.ExecuteOnMainThread(() => { SetStatutIconsFromGlobal(isAJour); });
            }
            else
            {
                m_iconStatutAJourGO.SetActive(isAJour);
                m_iconStatutMettreAJourGO.SetActive(!isAJour);
            }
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

        /// <summary>
        /// Refresh name, index, and status icons.
        /// </summary>
        /// <param name="newInfo"></param>
        /// <param name="isAsync"></param>
        public void RefreshInfo(ISharedFolders newInfo, bool isAsync = false)
        {
            // The async branch queues both updates together, and inside it SetStatutIcons is
            // called with isAsync false because that code already runs on the main thread.
            if (isAsync)
            {
                GlobalManager.Instance.ExecuteOnMainThread(() =>
                {
                    SetLabelName(newInfo.GetUserOverridenFolderName());
                    SetStatutIcons(newInfo.GetStatutIsAJour(), false);
                });
            }
            else
            {
                SetLabelName(newInfo.GetUserOverridenFolderName());
                SetStatutIcons(newInfo.GetStatutIsAJour(), false);
            }
        }

        /// <summary>
        /// Shared folders are not deleted from a vignette; this only logs.
        /// </summary>
        public override void ConfirmDeleteTarget()
        {
            Debug.LogError("[VignetteShared] It shouldn't be possible to destroy this by vignette.");
        }

        public void SetRealInstance(FormationPartageVignette vignetteInstance)
        {
            m_realVignetteInstance = vignetteInstance;
        }

        public FormationPartageVignette GetRealInstance()
        {
            return m_realVignetteInstance;
        }

        public void SetFolder(ISharedFolders folder)
        {
            TargetObject = folder;
        }

        protected override DirectoryInfo GetDirectory() => RefSharedFolders.GetDirectory();
        protected override VsResourcesFile GetResFile() => RefSharedFolders.GetResFile();
        protected override IReadOnlyList<VsImportItem> GetList3DModels() => RefSharedFolders.GetList3DModels();
        protected override ISharedFolders GetSharedFolderRef() => RefSharedFolders;

        public VsResourcesFile GetKey()
        {
            return RefSharedFolders.GetResFile();
        }
    }
}
