/*
 * Builds the shared-folders menu by cloning the vignettes held by VignetteGestionManager into two
 * lists, official and custom, and rebuilds both whenever the shared-folder list or a lock changes.
 * Adding a folder opens an overlay folder picker and hides this menu. On success or cancel,
 * ResetImportPanelToStandardUse restores the menu and then acts on the picked path: it registers
 * the folder as existing resources when it holds the expected files, or creates a new resource
 * folder when it has no files. m_input carries the picked path from OnSuccess into that reset and
 * is cleared afterwards. Unsubscribe and refresh requests go through a confirmation window that
 * disables the tabs and the add button until it closes.
 */
using System;
using System.IO;
using System.Linq;
using Script._3DModelDisplay.VsImportItem;
using Script.AbstractClasses;
using Script.General.Managers;
using Script.Segmentation;
using Script.Util;
using SimpleFileBrowser;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using VS.Util;
using WebSocketSharp;

namespace Script.IHM.SharedFolders
{
    using FileBrowser = global::SimpleFileBrowser.FileBrowser;
    public class SharedFoldersMenu : MenuVignettable
    {
        [SerializeField]
        private Transform m_contentParentTransformOfPartagesOfficials;
        [SerializeField]
        private Transform m_contentParentTransformOfPartagesPersonnalises;

        /// <summary>
        /// Holds the overlay browser while it is open; the reset destroys it.
        /// </summary>
        private GameObject m_instanceOfWorldFileBrowser;
        [SerializeField]
        private Transform m_fileBrowserParent;
        [SerializeField]
        private GameObject m_toHideWhenfileBrowser;

        /// <summary>
        /// Path chosen in the browser. OnSuccess sets it, and ResetImportPanelToStandardUse reads
        /// it and then clears it.
        /// </summary>
        private string m_input;

        [SerializeField]
        private Button m_generalSublet;
        [SerializeField]
        private Button m_userSublet;
        [SerializeField]
        private Button m_licence3DSublet;
        [SerializeField]
        private Button m_partageSublet;

        [SerializeField]
        private Button m_addButton;

        private const bool AllowMultiSelection = false;
        private void OnEnable()
        {
            // Subscribes to all three change sources, then rebuilds at once so the lists are
            // current whenever the menu is shown.
            VignetteGestionManager.OnChangeToListSharedFoldersPartages += ReloadListOfVignettesPartages;
        
            VsResourcesFile.OnLockChange += ReloadListOfVignettesPartages;
            
            GlobalManager.OnLockChange += ReloadListOfVignettesPartages;

            ReloadListOfVignettesPartages();
        }
        private void OnDisable()
        {
            // Removes exactly the handlers added in OnEnable, so a hidden menu does not rebuild
            // itself.
            VignetteGestionManager.OnChangeToListSharedFoldersPartages -= ReloadListOfVignettesPartages;
        
            VsResourcesFile.OnLockChange -= ReloadListOfVignettesPartages;
            
            GlobalManager.OnLockChange -= ReloadListOfVignettesPartages;
        }
        // Start is called before the first frame update
        void Start()
        {
            // Unity calls OnEnable before Start, so on first activation the lists are built twice.
            ReloadListOfVignettesPartages();
        }

        private void OnDestroy()
        {
            // Handlers are removed again on destruction; any exception is logged instead of
            // propagating out of OnDestroy.
            try
            {
                VignetteGestionManager.OnChangeToListSharedFoldersPartages -= ReloadListOfVignettesPartages;
        
                VsResourcesFile.OnLockChange -= ReloadListOfVignettesPartages;
            
                GlobalManager.OnLockChange -= ReloadListOfVignettesPartages;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private void ReloadListOfVignettesPartages()
        {
            // Both lists are emptied first, so each reload shows only the manager's current
            // vignettes and copies do not pile up.
            GameObjectUtil.ClearChildren(m_contentParentTransformOfPartagesOfficials);
            GameObjectUtil.ClearChildren(m_contentParentTransformOfPartagesPersonnalises);

            VignetteGestionManager vmg = GlobalManager.Instance.VignetteGestionManager;

            foreach (var a in vmg.GetListSharedFoldersVignettesPartagesOfficials())
            {
                CreateInstancesVignetteOfGestionSharedFoldersPrefab(a, m_contentParentTransformOfPartagesOfficials);
            }
        
            foreach (var a in vmg.GetListSharedFoldersVignettesPartagesPersonnalises())
            {
                CreateInstancesVignetteOfGestionSharedFoldersPrefab(a, m_contentParentTransformOfPartagesPersonnalises);
            }
        }

        private void CreateInstancesVignetteOfGestionSharedFoldersPrefab(SharedFoldersVignette vignette, Transform contentParentTransform)
        {
            // The manager's vignette is cloned, not reparented. Index, pool reference, target
            // folder and confirmation flag are then copied onto the clone, and this menu is set as
            // its Menu.
            SharedFoldersVignette sharedFoldersVignette = Instantiate(vignette.gameObject, contentParentTransform).GetComponent<SharedFoldersVignette>();

            sharedFoldersVignette.Index = vignette.Index;

            sharedFoldersVignette.Menu = this;

            sharedFoldersVignette.RefInPool = vignette.RefPoolSharedFoldersVignette;

            sharedFoldersVignette.TargetObject = vignette.RefSharedFolders;

            sharedFoldersVignette.IsConfirmationWindowPresent = vignette.IsConfirmationWindowPresent;

            // If a confirmation window was open for the source vignette, the clone starts with its
            // buttons disabled to match.
            if (sharedFoldersVignette.IsConfirmationWindowPresent)
            {
                sharedFoldersVignette.SetInteractableButtons(false);
            }
        }

        private void OnSuccess(string[] files)
        {
            // An empty or null selection logs an error and returns here without calling the reset.
            if (files.IsNullOrEmpty())
            {
                Debug.LogError("[Library3dMenu] Via browser :: no item selected.");
                return;
            }

            // With several paths only the first is used, and a warning is logged.
            if (files.Length > 1)
            {
                Debug.LogWarning("[Library3dMenu] Via browser :: selected more than one item. Is not possible at the moment.");
            }

            // The path must be stored before the reset, because the reset reads m_input to decide
            // what to import.
            m_input = files[0];
            ResetImportPanelToStandardUse();
        }
        
        public void OpenFileBrowser()
        {
            // Resetting first destroys any earlier browser instance. The menu and the main button
            // menu are then hidden while the overlay is up, and both success and cancel lead back
            // to the reset.
            ResetImportPanelToStandardUse();
            m_instanceOfWorldFileBrowser = SimpleFileBrowser.VsFileBrowser.InstantiateOverlayFileBrowser();
            gameObject.SetActive(false);
            GlobalManager.Instance.GetIHMButtonMenu().SetActive(false);
            InitializeFileBrowser(OnSuccess, ResetImportPanelToStandardUse);
        }

        private void ResetImportPanelToStandardUse()
        {
            gameObject.SetActive(true);
            if (m_instanceOfWorldFileBrowser)
            {
                GameObjectUtil.Destroy(m_instanceOfWorldFileBrowser);
            }
            
            // No path is pending after a cancel or after a previous reset, so nothing is imported
            // in those cases.
            if (!m_input.IsNullOrEmpty())
            {
                DirectoryInfo selected = new(m_input);
                if (selected.Exists)
                {
                    // Only files are counted here: a folder that contains subfolders but no files
                    // still takes the new-resource-folder branch below.
                    if (selected.GetFiles().Length != 0)
                    {
                        bool resVSRes = false;
                        bool internal3dObjects = false;
                        bool resVSInstances = false;

                        FileInfo resource = null;

                        foreach (FileInfo fi in selected.GetFiles())
                        {
                            // The FileInfo of resources.vsres is kept so it can be passed to
                            // AddExistingResources.
                            if (fi.Name == "resources.vsres")
                            {
                                resource = fi;
                                resVSRes = true;
                            }
                            if (fi.Name == "resources_instances.msz")
                            {
                                resVSInstances = true;
                            }
                        }
                        foreach (DirectoryInfo directoryInternalObjects in selected.GetDirectories())
                        {
                            if (directoryInternalObjects.Name == "InternalObjects")
                            {
                                internal3dObjects = true;
                            }
                        }

                        // All three markers must be present (resources.vsres,
                        // resources_instances.msz and an InternalObjects subfolder); a non-empty
                        // folder missing any of them is silently ignored.
                        if (resVSRes & resVSInstances & internal3dObjects)
                        {
                            AddNewResources(selected, resource);
                        }
                    }
                    else
                    {
                        GlobalManager.Instance.SessionManager.GetResPackFile().CreateNewResourceFolder(m_input, true);
                    }
                }
            }
            GlobalManager.Instance.GetIHMButtonMenu().SetActive(true);
            // Cleared so the same path is not imported again on the next reset.
            m_input = "";
        }

        private void AddNewResources(DirectoryInfo directoryInfo, FileInfo fileInfo)
        {
            GlobalManager.Instance.SessionManager.GetResPackFile().AddExistingResources(fileInfo, directoryInfo);
        }
        
        private void InitializeFileBrowser(FileBrowser.OnSuccess onSuccess,FileBrowser.OnCancel onCancel)
        {
            FileBrowser.SetFilters(true, ExtensionUtil.Supported3DModelsFormats);
            // Folder pick mode with multi-selection off, so the browser normally returns a single
            // folder path.
            FileBrowser.ShowLoadDialog( onSuccess, onCancel, FileBrowser.PickMode.Folders, false, null, null, "Choisir le folder à créer", "Select" );
        }

        /// <summary>
        /// Same flow as OpenFileBrowser, except that cancel calls OpenFileBrowser, which resets and
        /// then reopens the browser. A 10-second notification asks the user to remove the headset.
        /// </summary>
        private void SwitchFromWorldToOverlay()
        {
            ResetImportPanelToStandardUse();
            m_instanceOfWorldFileBrowser = SimpleFileBrowser.VsFileBrowser.InstantiateOverlayFileBrowser();
            GlobalManager.Instance.GetIHMButtonMenu().SetActive(false);
            gameObject.SetActive(false);
            InitializeFileBrowser(OnSuccess,  OpenFileBrowser);
            NotificationManager.Get().CreateTemporaryNotification("Veuillez retirer votre casque afin d'interagir avec la fenêtre d'import des modèles 3D", 10f);
        }

        /// <summary>
        /// Applies the same state to every vignette in both lists and records the confirmation flag
        /// as its inverse.
        /// </summary>
        private void ChangeVignettesInteractable(bool areButtonsInteractables)
        {
            foreach (SharedFoldersVignette item in m_contentParentTransformOfPartagesOfficials.GetComponentsInChildren<SharedFoldersVignette>())
            {
                if (item)
                {
                    item.IsConfirmationWindowPresent = !areButtonsInteractables;
                    item.SetInteractableButtons(areButtonsInteractables);
                }
            }
            foreach (SharedFoldersVignette item in m_contentParentTransformOfPartagesPersonnalises.GetComponentsInChildren<SharedFoldersVignette>())
            {
                if (item)
                {
                    item.IsConfirmationWindowPresent = !areButtonsInteractables;
                    item.SetInteractableButtons(areButtonsInteractables);
                }
            }
        }
        /// <summary>
        /// Searches only the list that matches the folder's custom flag and refreshes the first
        /// clone with the same Index; nothing happens if no clone matches.
        /// </summary>
        private void RefreshInfoOfSingleVignette(SharedFoldersVignette inputVignette)
        {
            Transform transformWhereVignetteIsPresent;
            if (inputVignette.RefSharedFolders.GetIsCustomFolder())
            {
                transformWhereVignetteIsPresent = m_contentParentTransformOfPartagesPersonnalises;
            }
            else 
            {
                transformWhereVignetteIsPresent = m_contentParentTransformOfPartagesOfficials;
            }
            foreach (SharedFoldersVignette item in transformWhereVignetteIsPresent.GetComponentsInChildren<SharedFoldersVignette>())
            {
                if (item && item.Index == inputVignette.Index)
                {
                    item.RefreshInfo(inputVignette.RefSharedFolders, false);
                    return;
                }
            }
        }

        public void ButtonCreateDossierPersonnalise()
        {
            OpenFileBrowser();
        }

        public void ButtonAddDossierPersonnalise()
        {
            return;
        }

        public void DeleteVignette(ViewportVignettes vignette)
        {
        }

        private void OpenConfirmationWindow()
        {
            // An already open window is closed first, which re-enables the controls, before it is
            // reopened and they are disabled again.
            if (m_confirmationWindowBehaviour.gameObject.activeSelf)
            {
                CloseConfirmationWindow();
            }
            m_confirmationWindowBehaviour.gameObject.SetActive(true);
            ChangeTabsInteractableState(false);
            ChangeButtonsInteractableState(false);
        }

        private void ChangeButtonsInteractableState(bool newState)
        {
            m_addButton.interactable = newState;
        }
        private void CloseConfirmationWindow()
        {
            m_confirmationWindowBehaviour.gameObject.SetActive(false);
            ChangeTabsInteractableState(true);
            ChangeButtonsInteractableState(true);
        }
        public void ChangeTabsInteractableState(bool areTabsInteractables)
        {
            m_generalSublet.interactable = areTabsInteractables;
            m_userSublet.interactable = areTabsInteractables;
            m_licence3DSublet.interactable = areTabsInteractables;
            m_partageSublet.interactable = areTabsInteractables;
        }

        public void Unsubscribe(SharedFoldersVignette vignette)
        {
            // Tabs and buttons are left untouched when the window reference is missing, because
            // the method returns before OpenConfirmationWindow.
            if (!m_confirmationWindowBehaviour)
            {
                Debug.LogError("No prefab for ConfirmationWindowBehaviour.");
                return;
            }
            OpenConfirmationWindow();

            m_confirmationWindowBehaviour.GetComponent<ConfirmationWindowBehaviour>().
                SetDialogBox(LocalizationUtil.GetLocalizedString("Tablette", "Voulez-vous vraiment vous desabonner ?"), () =>
                {
                    // A second dialog appears only if some model has segmentation items. A null
                    // model list makes ?. yield null, which skips that dialog.
                    if (vignette.RefSharedFolders.GetList3DModels()?.FirstOrDefault(x => x is not null
                            && !x.Segmentation3dItems.IsNullOrEmpty()) != null)
                    {
                        m_confirmationWindowBehaviour.
                        SetDialogBox(LocalizationUtil.GetLocalizedString("Tablette", "deleteSegmentationOn3dModels"), ()
                            =>
                        {
                            ConfirmUnsubscribe(vignette);
                        },
                            CloseConfirmationWindow);
                        // Returning here stops the direct ConfirmUnsubscribe below from running
                        // before the second dialog is answered.
                        return;
                    }

                    ConfirmUnsubscribe(vignette);
                },
                    () =>
                    {
                        CloseConfirmationWindow();
                    });
        }
        public void Refresh(SharedFoldersVignette vignette)
        {
            if (!m_confirmationWindowBehaviour)
            {
                Debug.LogError("No prefab for ConfirmationWindowBehaviour.");
                return;
            }

            OpenConfirmationWindow();

            // One step only: confirming calls ConfirmRefresh, and cancelling closes the window.
            m_confirmationWindowBehaviour.GetComponent<ConfirmationWindowBehaviour>().
                SetDialogBox(LocalizationUtil.GetLocalizedString("Tablette", "RefreshPartage"), () => ConfirmRefresh(vignette),
                    CloseConfirmationWindow);
        }

        private void ConfirmUnsubscribe(SharedFoldersVignette folderVignette)
        {
            // The window is closed first, re-enabling the tabs and the add button, before the
            // action is handed to the vignette.
            CloseConfirmationWindow();
        
            folderVignette.UnSubscribe();
        }

        private void ConfirmRefresh(SharedFoldersVignette folderVignette)
        {
            CloseConfirmationWindow();
        
            folderVignette.Refresh();
        }
    }
}
