/*
 * Displays one shared folder as a vignette and keeps it in sync by polling. The folder is held as
 * the base class's TargetObject. Each frame, Update reads the folder's up-to-date status, edit
 * rights and user-visible name and pushes them to the status icons, rights tag and label.
 * Directory, resource file and 3D model list requests are all forwarded to the folder. Status and
 * info updates can be queued onto the main thread when called asynchronously.
 */
using System.Collections.Generic;
using System.IO;
using Script._3DModelDisplay.VsImportItem;
using Script.AbstractClasses;
using Script.Interfaces.Adapters;
using UnityEngine;
using Script.IHM.SharedFolders;
using Script.General.Managers;
using Script.Library3d;
using Script.Tools.Import;
using UnityEngine.UI;
using Photon.Pun;

namespace Script.Tools.Annotation
{
    public class DocumentsPartageVignette : RefreshPartageVignettes
    {
        [SerializeField] private GameObject m_iconStatutAJourGO;
        [SerializeField] private GameObject m_iconStatutMettreAJourGO;
        [SerializeField] private RectTransform m_vignetteContainer;
        [SerializeField] private ContainerSharedFolderReadWriteRights m_containerSharedFolderReadWriteRights;

        /// <summary>
        /// Casts the base class's RefInPool.
        /// </summary>
        public DocumentsPartageVignette RefPoolVignette { get { return (DocumentsPartageVignette)this.RefInPool; } }
        /// <summary>
        /// Every frame, Update reads through this cast. SetFolder must have set an ISharedFolders
        /// target before the vignette updates.
        /// </summary>
        public ISharedFolders RefSharedFolders { get { return (ISharedFolders)this.TargetObject; } }
        public RectTransform VignetteContainer { get { return m_vignetteContainer; } }
        
        private void Update()
        {
            SetStatutIcons(RefSharedFolders.GetStatutIsAJour());
            UpdateTagReadWriteRights();
            SetLabelName(RefSharedFolders.GetUserOverridenFolderName());
        }

        /// <summary>
        /// Exactly one of the two status icons is active at a time. With isAsync, the toggle is
        /// queued on the main thread through SetStatutIconsFromGlobal, which does the same toggle.
        /// </summary>
        private void SetStatutIcons(bool isAJour, bool isAsync = false)
        {
            if (isAsync)
            {
                GlobalManager.Instance.ExecuteOnMainThread(() =>
                                    {
                                        SetStatutIconsFromGlobal(isAJour);
                                    });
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
            // The tag is rewritten every frame, so a rights change on the folder shows up on the
            // next Update.
            if(RefSharedFolders.CanIEditIt())
            {
                m_containerSharedFolderReadWriteRights.HaveWriteRights();
            }
            else
            {
                m_containerSharedFolderReadWriteRights.HaveReadOnlyRights();
            }
        }

        /// <summary>
        /// newInfo may differ from the held folder, but Update overwrites the label and icons with
        /// the held folder's values on the next frame. In the async branch, the queued lambda calls
        /// SetStatutIcons with isAsync false, so the icons are toggled directly.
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
            }
            else
            {
                SetLabelName(newInfo.GetUserOverridenFolderName());
                SetStatutIcons(newInfo.GetStatutIsAJour());
            }
        }
        
        /// <summary>
        /// Deletion from the vignette is refused; only an error is logged.
        /// </summary>
        public override void ConfirmDeleteTarget()
        {
            Debug.LogError("[VignetteShared] It shouldn't be possible to destroy this by vignette.");
        }

        protected override DirectoryInfo GetDirectory() => RefSharedFolders.GetDirectory();
        protected override VsResourcesFile GetResFile() => RefSharedFolders.GetResFile();
        protected override IReadOnlyList<VsImportItem> GetList3DModels() => RefSharedFolders.GetList3DModels();
        protected override ISharedFolders GetSharedFolderRef() => RefSharedFolders;
        
        public void BtnRefresh()
        {
            // While connected to Photon, only a localized notification is shown. Otherwise the
            // refresh runs only if the owning menu is an ImportMenuBehaviour.
            if (PhotonNetwork.IsConnected)
            {
                NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Tablette", "DisconnectMultiPartage"));
                return;
            }
            if (m_menu is ImportMenuBehaviour importMenuBehaviour)
            {
                importMenuBehaviour.Refresh(this);
            }
        }
        
        public void SetFolder(ISharedFolders folder)
        {
            TargetObject = folder;
        }
        
        /// <summary>
        /// The folder's resource file serves as this vignette's key.
        /// </summary>
        public VsResourcesFile GetKey() => RefSharedFolders.GetResFile();
    }
}
