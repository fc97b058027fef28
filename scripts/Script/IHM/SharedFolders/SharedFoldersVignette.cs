/*
 * Drives one shared-folder card in a pooled vignette list. It shows the folder's name, path,
 * up-to-date status and read/write rights, and it re-polls the status and rights every frame. Most
 * button presses go to the owning SharedFoldersMenu and do nothing when that menu is not set.
 * Unsubscribing rewrites the default res-pack file without the folder's lines, then tears down
 * what was loaded from the folder: formations, shared vignettes, imported 3D models and the
 * resource file. Refresh runs the same teardown and re-adds the folder's resources. The card also
 * moves or copies imported items and formations into the folder; writes require the target
 * resource file to be writable and locked by the current user.
 */
namespace Script.IHM.SharedFolders
{
    #region Usings

    using Script._3DModelDisplay;
    using Script._3DModelDisplay.VsImportItem;
    using Script.AbstractClasses;
    using Script.Formation.Data;
    using Script.Formation.IHM;
    using Script.General.Managers;
    using Script.General.Project;
    using static Script.General.Project.ProjectReader;
    using Script.Interfaces.Adapters;
    using Script.Library3d;
    using Script.Segmentation;
    using Script.Util;
    using Sirenix.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Debug = UnityEngine.Debug;
    using Object = UnityEngine.Object;

    #endregion

    public class SharedFoldersVignette : ViewportVignettes
    {
        #region Fields

        [SerializeField]
        private TextMeshProUGUI m_labelFolderPath;

        [SerializeField]
        private GameObject m_iconStatutAJourGO;

        [SerializeField]
        private GameObject m_iconStatutMettreAJourGO;

        [SerializeField]
        private Button m_btnOpenFolder;

        [SerializeField]
        private Button m_btnCopyLink;

        [SerializeField]
        private Button m_btnShareWithOthers;

        [SerializeField]
        private Button m_btnCreateFolderZip;

        [SerializeField]
        private Button m_btnUnsubscribe;

        [SerializeField]
        private Button m_btnEdit;

        [SerializeField]
        private Image m_btnEditImage;

        [SerializeField]
        private TMP_InputField m_tmpInputField;

        [SerializeField]
        private ContainerSharedFolderReadWriteRights m_containerSharedFolderReadWriteRights;

        #endregion

        #region Properties

        /// <summary>
        /// The pooled counterpart of this card; EndEditMode refreshes it so the pooled copy also
        /// shows the new name, and ClearVsItems compares against its Index.
        /// </summary>
        public SharedFoldersVignette RefPoolSharedFoldersVignette => (SharedFoldersVignette)RefInPool;

        /// <summary>
        /// The folder data behind this card; nearly every method reads paths, the resource file and
        /// rights from it.
        /// </summary>
        public ISharedFolders RefSharedFolders => (ISharedFolders)TargetObject;

        /// <summary>
        /// The `as` cast yields null when the menu is not a SharedFoldersMenu, and the button
        /// handlers treat that null as "do nothing".
        /// </summary>
        private SharedFoldersMenu m_myMenuImplementationSharedFoldersMenu => m_menu as SharedFoldersMenu;

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no label is assigned; a null or empty path shows the placeholder text
        /// instead of a blank label.
        /// </summary>
        public void SetLabelFolderPath(string newFolderPath)
        {
            if (m_labelFolderPath != null)
            {
                if (string.IsNullOrEmpty(newFolderPath))
                {
                    m_labelFolderPath.text = "No Path";
                }
                else
                {
                    m_labelFolderPath.text = newFolderPath;
                }
            }
        }

        /// <summary>
        /// Toggled by BtnEdit; true while the name input field is shown in place of the label.
        /// </summary>
        private bool m_isEditMode = false;

        /// <summary>
        /// Polling every frame keeps the status icons and the rights tag in step with the folder
        /// without explicit refresh calls.
        /// </summary>
        private void Update()
        {
            SetStatutIcons(RefSharedFolders.GetStatutIsAJour());
            UpdateTagReadWriteRights();
        }

        /// <summary>
        /// Exactly one of the two icons is active at a time. With isAsync the change is queued to
        /// run on the main thread, because Unity objects must not be touched from other threads.
        /// </summary>
        private void SetStatutIcons(bool isAJour, bool isAsync = false)
        {
            if (isAsync)
            {
                GlobalManager.Instance.ExecuteOnMainThread(() => SetStatutIconsFromGlobal(isAJour));
                return;
            }
            m_iconStatutAJourGO.SetActive(isAJour);
            m_iconStatutMettreAJourGO.SetActive(!isAJour);
        }

        public void SetStatutIconsFromGlobal(bool isAJour)
        {
            // Unity's bool conversion is false once the object is destroyed; a queued callback can
            // run after that, so it must bail out here.
            if (!gameObject)
            {
                return;
            }
            m_iconStatutAJourGO.SetActive(isAJour);
            m_iconStatutMettreAJourGO.SetActive(!isAJour);
        }

        /// <summary>
        /// Shows the write tag or the read-only tag according to the folder's current rights.
        /// </summary>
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
        /// Set the buttons of the vignette depending on whether or not it is a custom folder or a default on.
        /// </summary>
        /// <param name="isCustomFolder">true if the folder is a custom folder</param>
        public void SetButtonsBasedOnFolderType(bool isCustomFolder)
        {
            // Same destroyed-object guard, because RefreshInfo can reach this from a callback
            // queued on the main thread.
            if (!gameObject)
            {
                return;
            }
            m_btnShareWithOthers.gameObject.SetActive(isCustomFolder);
            m_btnCreateFolderZip.gameObject.SetActive(isCustomFolder);
            m_btnUnsubscribe.gameObject.SetActive(isCustomFolder);
            m_btnEdit.gameObject.SetActive(isCustomFolder);
        }

        public override void SetInteractableButtons(bool areInteractable)
        {
            base.SetInteractableButtons(areInteractable);
            // Share and zip are set non-interactable whatever areInteractable is; Edit follows
            // areInteractable only when the user may edit the folder.
            m_btnShareWithOthers.interactable = false;
            m_btnCreateFolderZip.interactable = false;

            if (RefSharedFolders.CanIEditIt())
            {
                //set button areInteractable
                m_btnEdit.interactable = areInteractable;
            }
            else
            {
                //disable button
                m_btnEdit.interactable = false;
            }
        }

        public override void ConfirmDeleteTarget()
        {
            // Removal of a shared folder goes through unsubscribing, so this override only logs
            // and deletes nothing.
            Debug.LogError("[VignetteShared] It shouldn't be possible to destroy this by vignette.");
        }

        public void RefreshInfo(ISharedFolders newInfo, bool isAsync = false)
        {
            // The async path queues all four setters as one main-thread callback. SetStatutIcons
            // is called there without isAsync because the callback already runs on the main
            // thread.
            if (isAsync)
            {
                GlobalManager.Instance.ExecuteOnMainThread(() =>
                {
                    SetLabelName(newInfo.GetUserOverridenFolderName());
                    SetLabelFolderPath(newInfo.GetFolderPath());
                    SetStatutIcons(newInfo.GetStatutIsAJour());
                    SetButtonsBasedOnFolderType(newInfo.GetIsCustomFolder());
                });
            }
            else
            {
                SetLabelName(newInfo.GetUserOverridenFolderName());
                SetLabelFolderPath(newInfo.GetFolderPath());
                SetStatutIcons(newInfo.GetStatutIsAJour());
                SetButtonsBasedOnFolderType(newInfo.GetIsCustomFolder());
            }
        }

        public void RefreshStatutIcon(ISharedFolders newInfo)
        {
            // Updates only the status icons and leaves the name, path and buttons untouched.
            SetStatutIcons(newInfo.GetStatutIsAJour());
        }

        private void StartEditMode()
        {
            // The dark red tint marks the edit button as active; EndEditMode resets it to black.
            m_btnEditImage.color = new Color(0.45f, 0.01f, 0.01f);
            m_tmpInputField.text = m_labelVignetteNameToDisplay.text;
            // The input field's container sits two levels above the field, while the label's
            // container is its direct parent; these two are swapped.
            m_tmpInputField.transform.parent.parent.gameObject.SetActive(true);
            m_labelVignetteNameToDisplay.transform.parent.gameObject.SetActive(false);
        }

        private void EndEditMode()
        {
            m_btnEditImage.color = new Color(0f, 0f, 0f);

            // Copies the typed name back to the label, stores it as the folder's user name, then
            // refreshes the pooled card with it.
            m_labelVignetteNameToDisplay.text = m_tmpInputField.text;
            m_tmpInputField.transform.parent.parent.gameObject.SetActive(false);
            m_labelVignetteNameToDisplay.transform.parent.gameObject.SetActive(true);
            RefSharedFolders.SetUserOverridenFolderName(m_labelVignetteNameToDisplay.text);
            RefPoolSharedFoldersVignette.RefreshInfo(RefSharedFolders);
            GlobalManager.Instance.SetActiveFileInfo(true);
        }

        public void BtnOpenFolder()
        {
            if (m_myMenuImplementationSharedFoldersMenu == null)
            {
                return;
            }
            // Hands the folder path straight to Process.Start; there is no check here that the
            // directory exists.
            Process.Start(RefSharedFolders.GetFolderPath());
        }

        public void BtnCopyLink()
        {
            if (m_myMenuImplementationSharedFoldersMenu == null)
            {
                return;
            }
            // Puts the folder path on the system clipboard and shows a temporary notification made
            // of the localized message followed by the path.
            var linkToCopy = RefSharedFolders.GetFolderPath();
            GUIUtility.systemCopyBuffer = linkToCopy;
            NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("Information", "CopyToClipboard") + " " + linkToCopy, 6.0f);
        }

        public void BtnShareWithOthers()
        {
            if (m_myMenuImplementationSharedFoldersMenu == null)
            {
                return;
            }
        }

        public void BtnCreateFolderZip()
        {
            if (m_myMenuImplementationSharedFoldersMenu == null)
            {
                return;
            }
        }

        public void BtnUnsubscribe()
        {
            // Only hands this card to the menu; the file and model teardown lives in UnSubscribe
            // below.
            if (m_myMenuImplementationSharedFoldersMenu != null)
            {
                m_myMenuImplementationSharedFoldersMenu.Unsubscribe(this);
            }
        }

        private void DeleteModelsForDirectory(string currentDirectoryName)
        {
            // A missing directory returns at once, so nothing is removed in that case, not even
            // the res file entries.
            if (!Directory.Exists(currentDirectoryName))
            {
                return;
            }

            VsResourcesFile resFile = RefSharedFolders.GetResFile();
            SessionManager sessionManager = GlobalManager.Instance.SessionManager;
            VsProjectResourcesReader projectResourcesReader = sessionManager.GetProjectResourcesReader();
            // The res file is dropped from the reader's full list and its non-project writable
            // list. The writable dictionary is keyed by the path of resources.vsres inside the
            // folder.
            projectResourcesReader.GetAllResFiles().Remove(resFile);
            projectResourcesReader.GetNonProjectWritableFiles().Remove(resFile);
            projectResourcesReader.GetWriteableDict().Remove(Path.Combine(currentDirectoryName, "resources.vsres"));

            List<Library3dPartageVignette> library3DSharedFolderList = GlobalManager.Instance.VignetteGestionManager.GetListLibrary3dPartageVignettesPartagesPersonnalises();
            List<FormationPartageVignette> formationPartageVignettesList = GlobalManager.Instance.VignetteGestionManager.GetListFormationPartageVignettesFromImported();
            DirectoryInfo subDirectoryInfo = new DirectoryInfo(Path.Combine(currentDirectoryName, "Formations"));
            if (subDirectoryInfo.Exists)
            {
                // Iterates over a copy so that deleting vignettes inside the loop cannot
                // invalidate the enumeration.
                foreach (FormationVignette formationVignette in GlobalManager.Instance.VignetteGestionManager.GetListFormationVignettes().ToList())
                {
                    // The null check guards formations that have no internal resource file before
                    // their parent res file is compared.
                    if (formationVignette.RefFormation.InternalResourceFile != null
                        && formationVignette.RefFormation.GetParentResFile() == resFile)
                    {
                        GlobalManager.Instance.VignetteGestionManager.DeleteVignetteFormation(formationVignette);
                        // Besides the vignette, the formation's workspace holder object and each
                        // step's holder are destroyed, so no scene objects of the formation
                        // remain.
                        Object.Destroy(formationVignette.RefFormation.ApiWorkspace.ApiObjectHolder);

                        foreach (FormationStep formationVignetteRefFormationStep in formationVignette.RefFormation.m_steps)
                        {
                            Object.Destroy(formationVignetteRefFormationStep.ApiWorkspace.ApiObjectHolder);
                        }
                    }
                }
            }

            foreach (Library3dPartageVignette library3DSharedFolder in library3DSharedFolderList)
            {
                if (library3DSharedFolder.RefSharedFolders.GetResFile() == resFile)
                {
                    // The deletion is for this card's folder, not for the matched vignette, so one
                    // call per list is enough and the loop stops at the first match.
                    GlobalManager.Instance.VignetteGestionManager.DeleteVignetteSharedFolders(RefSharedFolders);
                    break;
                }
            }

            foreach (FormationPartageVignette formationPartageVignette in formationPartageVignettesList)
            {
                if (formationPartageVignette.RefSharedFolders.GetResFile() == resFile)
                {
                    GlobalManager.Instance.VignetteGestionManager.DeleteVignetteSharedFolders(RefSharedFolders);
                    break;
                }
            }

            // Models are cleared while the res file still exists; only afterwards are its lock
            // file and its entry in the res pack destroyed.
            ClearVsItems();

            resFile.DestroyLockFile();
            sessionManager.GetResPackFile().DestroyResFile(resFile);
        }

        /// <summary>
        /// Unsubscribe the user from the folder
        /// does this by deleting the resPack.vsres file data
        /// then deletes project folder and all the objects instantiated from it
        /// </summary>
        public void UnSubscribe()
        {
            string currentDirectoryName = RefSharedFolders.GetDirectory().FullName;
            // A session in this folder or in a subfolder of it also has its tablets reset.
            if (FormationUnit.ActiveFormation != null && LineReferencesDirectory(FormationUnit.ActiveFormation.InternalResourceFile.GetDirectory().FullName, currentDirectoryName))
            {
                FormationUnit.ActiveFormation.GetFormationMenu().ResetAllTablets();
            }
            // The default res pack file lists the loaded resource folders one per line; this
            // folder's lines are removed from it.
            FileInfo resPackFile = GlobalManager.Instance.SessionManager.GetProjectResourcesReader().GetDefaultRespack();

            // Any failure is logged and rethrown. If reading fails, the file is unchanged; if the
            // model teardown fails, the file has already been rewritten.
            try
            {
                List<string> linesList = File.ReadAllLines(resPackFile.FullName).ToList();
                // Drops every res-pack line that contains the directory path as a whole path,
                // which includes subfolders.
                linesList.RemoveAll(line => LineReferencesDirectory(line, currentDirectoryName));
                File.WriteAllLines(resPackFile.FullName, linesList);
                DeleteModelsForDirectory(currentDirectoryName);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// Matches the directory only as a whole path component, using case-sensitive ordinal
        /// comparison. Example: with "C:\Shared\A\", the trimmed path is "C:\Shared\A". The line
        /// "C:\Shared\A\resources.vsres" matches because '\' follows the path. The line
        /// "C:\Shared\AB" does not, because 'B' follows and there is no later occurrence.
        /// </summary>
        private static bool LineReferencesDirectory(string line, string directoryPath)
        {
            string trimmedPath = directoryPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            int index = line.IndexOf(trimmedPath, StringComparison.Ordinal);
            while (index >= 0)
            {
                int end = index + trimmedPath.Length;
                // A match counts when it reaches the end of the line or is followed by a separator
                // or ':'.
                if (end == line.Length
                    || line[end] == Path.DirectorySeparatorChar
                    || line[end] == Path.AltDirectorySeparatorChar
                    || line[end] == ':')
                {
                    return true;
                }
                // The search resumes one character past the last hit, so later occurrences in the
                // same line are still checked.
                index = line.IndexOf(trimmedPath, index + 1, StringComparison.Ordinal);
            }
            return false;
        }

        public void BtnRefresh()
        {
            // Refreshing is refused while any item of the folder's res file has no model created
            // yet; a notification is shown and the menu is not called.
            foreach (VsImportItem importItem in RefSharedFolders.GetResFile().GetResAllImportItems())
            {
                if (!importItem.IsModelCreated())
                {
                    NotificationManager.Get().CreateNotification("Vous ne pouvez pas refresh ce dossier tant que tout les objets n'ont pas été créés.");
                    return;
                }
            }

            if (m_myMenuImplementationSharedFoldersMenu != null)
            {
                m_myMenuImplementationSharedFoldersMenu.Refresh(this);
            }
        }

        private void ClearVsItems()
        {
            // Works on a snapshot of the folder's items; with no items it returns early and skips
            // both the vignette removal and the progress removal.
            List<Library3dPartageVignette> library3dSharedModelsVignettesList = GlobalManager.Instance.VignetteGestionManager.GetListLibrary3dPartageVignettesPartagesPersonnalises();
            List<VsImportItem> vsItemsList = RefSharedFolders.GetList3DModels().ToList();
            if (vsItemsList.Count == 0)
            {
                return;
            }

            IReadOnlyList<VsImportItem> vsItemsSharedReadOnlyList = RefSharedFolders.GetList3DModels();

            // Walks backwards and reads the live list with the same index i as the snapshot.
            for (int i = vsItemsList.Count - 1; i >= 0; i--)
            {
                VsImportItem vsItem = vsItemsList[i];
                if (vsItem == null)
                {
                    continue;
                }

                // Only items that belong to segmentation entries are removed from the segmentation
                // manager.
                if (!vsItem.Segmentation3dItems.IsNullOrEmpty())
                {
                    SegmentationManager.Instance.RemoveModelFromSegmentationItems(vsItem);
                }

                if (vsItem.GetVignette() != null)
                {
                    GlobalManager.Instance.Library3dManager.DeleteLibrary3dImportModelGroupsImportedWithTablette(vsItemsSharedReadOnlyList[i]
                        .GetVignette());
                }

                //Stop the import process
                vsItem.CancelImportFormation("[SharedFolders] Remove From Vignette");

                //Destroy the created 3d models
                if (vsItem.GetModel3DSerializable())
                {
                    Object.Destroy(vsItem.GetModel3DSerializable().gameObject);
                }
            }

            foreach (Library3dPartageVignette library3dSharedModel in library3dSharedModelsVignettesList)
            {
                // The folder's shared vignette is deleted once, when a library vignette's pooled
                // Index equals this card's pooled Index.
                if (library3dSharedModel.RefPoolLibrary3dSharedModelsVignette.Index == RefPoolSharedFoldersVignette.Index)
                {
                    GlobalManager.Instance.VignetteGestionManager.DeleteVignetteSharedFolders(RefSharedFolders);
                    break;
                }
            }

            // The null-conditional call skips progress cleanup when there is no library manager.
            GlobalManager.Instance.Library3dManager?.RemoveFromLibraryMainProgress(vsItemsList);
        }

        /// <summary>
        /// Delete the models of the folder and load all of them again
        /// </summary>
        public void Refresh()
        {
            string currentDirectoryName = RefSharedFolders.GetDirectory().FullName;

            // Full teardown first, then the folder's resources.vsres is re-added to the res pack
            // together with its directory.
            DeleteModelsForDirectory(currentDirectoryName);

            FileInfo resFileInfo = new FileInfo(Path.Combine(currentDirectoryName, "resources.vsres"));

            DirectoryInfo directoryInfo = new DirectoryInfo(currentDirectoryName);
            VsResourcesFile vsResFile = RefSharedFolders.GetResFile();
            FileInfo modelDbInfo = new FileInfo(vsResFile.GetModelDbPath());
            GlobalManager.Instance.SessionManager.GetResPackFile().AddExistingResources(resFileInfo, directoryInfo);
            // The res file is stamped with the model database's last write time in UTC.
            vsResFile.SetDateTimeInstance(modelDbInfo.LastWriteTimeUtc);
        }

        public void ReadResFolder(VsResourcesFile file)
        {
            string dbFilePath = file.GetModelDbPath();
            // Imports the folder's model database and continues with GetListOfItems when the
            // import task finishes; that continuation is not tied to the main thread.
            VSImporter.multiImport(new[] { dbFilePath }, false, false, VsImportItem.VSItemDataType.User, false, false).ContinueWith(GetListOfItems);
        }

        public void GetListOfItems(Task<List<RvDEItemGroup>> task)
        {
            // Reading task.Result rethrows any import failure as an AggregateException inside the
            // continuation.
            List<RvDEItemGroup> listOfModelTables = task.Result;
            if (listOfModelTables.IsNullOrEmpty())
            {
                return;
            }

            List<RvDEItem> itemCollections = new List<RvDEItem>();

            foreach (RvDEItemGroup modelTable in listOfModelTables)
            {
                List<RvDEItem> items = modelTable.GetItems();
                if (!items.IsNullOrEmpty())
                {
                    itemCollections.AddRange(items);
                }
            }

            Debug.Log($"[DEBUG] Count of model tables = {listOfModelTables.Count}; Count of items = {itemCollections.Count}");

            // Items are keyed by SHA-256 checksum; Dictionary.Add throws if two imported items
            // share a checksum.
            var vsItemCollection = new Dictionary<string, VsImportItem>();
            foreach (var item in itemCollections)
            {
                if (!(item is VsImportItem vsItem))
                {
                    DebugUtil.Log(LogType.Error, "[SessionManager][VsImportItem] An item other than VsImportItem inside the model table is not allowed");
                    continue;
                }
                vsItemCollection.Add(vsItem.Sha256CheckSum, vsItem);
            }

            // Only logs res-file items whose checksum appears in the import; nothing is changed.
            foreach (VsImportItem resItem in RefSharedFolders.GetResFile().GetResAllImportItems())
            {
                if (vsItemCollection.ContainsKey(resItem.Sha256CheckSum))
                {
                    Debug.Log("Found a match for : " + resItem.Name);
                }
            }
        }

        /// <summary>
        /// Each item's result is ignored, so the save and refresh run once after the loop even if
        /// every item was refused.
        /// </summary>
        public void AddItemsToFolder(List<VsImportItem> list, bool isCopy)
        {
            VsResourcesFile vsResourcesFile = RefSharedFolders.GetResFile();
            foreach (VsImportItem importItem in list)
            {
                CanCopy(importItem, isCopy, vsResourcesFile);
            }

            GlobalManager.Instance.SessionManager.TempSaveToWritableDataBase(vsResourcesFile, true);
            GlobalManager.Instance.Library3dManager.RefreshTablette();
            GlobalManager.Instance.VignetteGestionManager.ForceOnChangeToListSharedFoldersPartages();
        }

        public void AddItemToFolder(VsImportItem item, bool isCopy)
        {
            VsResourcesFile vsResourcesFile = RefSharedFolders.GetResFile();
            // Unlike the batch version, a refused item skips the save and refresh entirely.
            if (!CanCopy(item, isCopy, vsResourcesFile))
            {
                return;
            }
            GlobalManager.Instance.SessionManager.TempSaveToWritableDataBase(vsResourcesFile, true);
            GlobalManager.Instance.Library3dManager.RefreshTablette();
            GlobalManager.Instance.VignetteGestionManager.ForceOnChangeToListSharedFoldersPartages();
        }

        /// <summary>
        /// Checks that the target res file is writable and locked by this user, then performs the
        /// move or the copy. It returns false only when the target fails those checks.
        /// </summary>
        private bool CanCopy(VsImportItem item, bool isCopy, VsResourcesFile vsResourcesFile)
        {
            var readOnlyNotificationText =
                LocalizationUtil.GetLocalizedString("Tablette", "notificationReadOnly");
            var lockedNotificationText =
                LocalizationUtil.GetLocalizedString("Tablette", "notificationLocked");

            if (!vsResourcesFile.IsWriteable())
            {
                NotificationManager.Get().CreateNotification(readOnlyNotificationText);
                return false;
            }

            if (!vsResourcesFile.IsLockedByMe())
            {
                NotificationManager.Get().CreateNotification(lockedNotificationText);
                return false;
            }

            if (!isCopy)
            {
                // In a move, an unwritable or unlocked origin only raises a notification and
                // clears this flag; the move still happens.
                bool isOriginItemWritable = true;

                //Check if we can cut this item
                VsResourcesFile originResFile = item.GetResFile();
                if (!originResFile.IsWriteable())
                {
                    NotificationManager.Get().CreateNotification(readOnlyNotificationText);
                    isOriginItemWritable = false;
                }
                else if (!originResFile.IsLockedByMe())
                {
                    NotificationManager.Get().CreateNotification(lockedNotificationText);
                    isOriginItemWritable = false;
                }

                //Change the 3d model file location
                var currentPath = Path.Combine(item.GetResFile().GetModelFolderPath(), item.ModelPath);
                var newPath = Path.Combine(vsResourcesFile.GetModelFolderPath(), item.ModelPath);
                // The model file is copied only when the destination does not already have it, and
                // the source file is left in place.
                if (!File.Exists(newPath))
                {
                    File.Copy(currentPath, newPath);
                }

                //Remove item from res file
                originResFile.RemoveImportItemFromModelTable(item);

                // Re-homes the item: it is bound to the target res file, its directory is pointed
                // at the target model folder, and it is registered in the target model table.
                item.SetResFile(vsResourcesFile);
                item.DirectoryPath = vsResourcesFile.GetModelFolderPath();
                vsResourcesFile.AddImportItemToModelTable(item);
                vsResourcesFile.OnNewImportItemRead(item);

                // The origin database is saved only when it is writable and locked by this user,
                // so otherwise its removal of the item is not saved here.
                if (isOriginItemWritable)
                {
                    GlobalManager.Instance.SessionManager.TempSaveToWritableDataBase(originResFile, true);
                }
            }
            else
            {
                // The copy reuses the model and origin paths, is bound to the target res file, and
                // takes over the name and app state.
                VsImportItem createdVsImportItem = new VsImportItem(item.ModelPath, item.OriginPath, VsImportItem.VSItemDataType.User, true, true, vsResourcesFile)
                {
                    Name = item.Name,
                    AppState = item.AppState
                };
                // New dictionaries are built, but their values are shared, so each saved-state
                // list is the same object in both items.
                createdVsImportItem.SetItemStateDictionary(new Dictionary<int, VsImportItem.VsItemState>(item.GetItemStateDictionary()));
                createdVsImportItem.SetSaveItemDictionary(new Dictionary<int, List<VsImportItem.SavedState>>(item.GetSaveItemDictionary()));

                //Save item
                var newPath = Path.Combine(createdVsImportItem.GetResFile().GetModelFolderPath(), createdVsImportItem.ModelPath);
                if (!File.Exists(newPath))
                {
                    File.Copy(Path.Combine(item.GetResFile().GetModelFolderPath(), item.ModelPath), newPath);
                }

                //Add item to list
                GlobalManager.Instance.Library3dManager.AddRunTimeImportItem(createdVsImportItem);
            }

            return true;
        }

        public void BtnEdit()
        {
            if (m_myMenuImplementationSharedFoldersMenu == null)
            {
                return;
            }

            // Each press flips between edit and display; leaving edit mode saves the typed name.
            m_isEditMode = !m_isEditMode;

            if (m_isEditMode)
            {
                StartEditMode();
            }
            else
            {
                EndEditMode();
            }
        }

        public void EndEdit()
        {
        }

        #region Formation

        public void AddFormation(FormationUnit formation, bool isCopy)
        {
            // Copy keeps the formation where it is, while cut moves it; either way the formation
            // manager does the work against this folder.
            if (isCopy)
            {
                CopyFormation(formation);
            }
            else
            {
                CutFormation(formation);
            }
        }

        public async void CutFormation(FormationUnit unit)
        {
            // As an async void method, exceptions from the awaited call cannot be caught or
            // awaited by the caller.
            await GlobalManager.Instance.FormationManager.CutFormation(unit, RefSharedFolders);
        }

        public async void CopyFormation(FormationUnit unit)
        {
            await GlobalManager.Instance.FormationManager.CopyFormation(unit, RefSharedFolders);
        }

        #endregion

        #endregion
    }
}
