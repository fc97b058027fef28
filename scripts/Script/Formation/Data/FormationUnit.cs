/*
 * Represents one training course stored as a folder on disk and keeps its folder, steps, API
 * workspace and networked state in step. The directory constructor creates the folder and its
 * resource folder. SetFiles is the path that rebinds the object to files that already exist. Edits
 * to the name and texts are written to formation.msz through ExportAsMsz, and the item list goes
 * to the instances file through UpdateFormation or SaveFormation. Opening, closing, playing and
 * hazard actions all pass through ProcessSerializableAction, which loads either the course or its
 * active step. When this client owns the networked behaviour, that method then flags the action
 * for relay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Photon.Voice;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.Formation.Data.Aleas;
using Script.General.Managers;
using Script.Serialization.Objects;
using Script.GalmeNoAPI;
using Script.ViSuAPI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Script.Interfaces;
using Sirenix.Utilities;

namespace Script.Formation.Data
{
    public class FormationUnit : FormationData, IItemVignettable
    {
        /// <summary>
        /// Static events raised by ProcessSerializableAction, only when a Play or Stop action finds
        /// an active step.
        /// </summary>
        public static UnityAction OnFormationEpisodeLaunched = null;
        public static UnityAction OnFormationEpisodeStopped = null;

        // Formation files

        public static readonly string FORMATION_MSZ_NAME = "formation.msz";

        public DirectoryInfo DirPath;
        public DirectoryInfo InternalObjects;

        /// <summary>
        /// Episodes of the course, each in a subfolder of DirPath named after the step.
        /// SetFormationSteps replaces the whole list, and CreateFormationStep and RemoveEpisode
        /// change it item by item.
        /// </summary>
        public List<FormationStep> m_steps = new List<FormationStep>();

        /// <summary>
        /// Step currently loaded, or null while the course itself is shown. It decides where
        /// loading progress, alea lookups and Open, Play and Stop actions are routed.
        /// </summary>
        private FormationStep m_activeStep = null;

        private VsResourcesFile m_parentResourceFile;
        private FormationUnitSerializableObjectBehaviour m_formationUnitSerializableObjectBehaviour;

        /// <summary>
        /// Shared across all instances. Set only by an Open action that finds no active step, and
        /// cleared by Close.
        /// </summary>
        private static FormationUnit s_activeFormation;

        public static FormationUnit ActiveFormation
        {
            get { return s_activeFormation; }
            private set { s_activeFormation = value; }
        }

        /// <summary>
        /// While a step is active, its progress is reported in place of the course's own.
        /// </summary>
        public override float LoadingPercentage
        {
            get
            {
                if (m_activeStep != null)
                {
                    return m_activeStep.LoadingPercentage;
                }
                return base.LoadingPercentage;
            }
        }
        
        public FormationUnit(DirectoryInfo dir)
        {
            // The name is set before the existence check, so it is the only state set when the
            // early return below is taken.
            SetName(dir.Name);

            if (dir.Exists)
            {
                UnityEngine.Debug.LogError("Directory named " + dir.Name +
                                           " already exists at " + dir.FullName);
                return;
            }

            if (!dir.Exists)
                Directory.CreateDirectory(dir.FullName);

            DirPath = dir;
            // The new resource folder is created inside the course folder. The InternalObjects
            // lookup on the next line depends on it being created.
            InternalResourceFile = GlobalManager.Instance.SessionManager.GetResPackFile().CreateNewResourceFolderFormation(dir.FullName);
            // Takes the first match by index, so an absent InternalObjects subfolder throws here.
            InternalObjects = DirPath.GetDirectories("InternalObjects")[0];
            
            // Each .msz file found overwrites m_instances, so when several exist the last one
            // enumerated is kept.
            DirPath.GetFiles().ForEach(file =>
            {
                if (file.Extension.Equals(".msz"))
                {
                    m_instances = file;
                }
            });

            m_apiWorkspaceV2 = new ApiWorkspace();
            m_apiWorkspaceV2.Initialize(m_name, null);
            
            // Falls back to a bare GameObject named after the workspace when Initialize left no
            // holder. InitializeSerializable parents the networked object under this holder, so it
            // must exist first.
            if (m_apiWorkspaceV2.ApiObjectHolder == null)
            {
                m_apiWorkspaceV2.ApiObjectHolder = new GameObject();
                m_apiWorkspaceV2.ApiObjectHolder.name = m_apiWorkspaceV2.Name;
            }

            // Runs after m_instances is chosen, so items are read from that file.
            LoadItemsFromMsz();
            
            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.Formation, null, this);

            InitializeSerializable();
        }

        public void SetParentResFile(VsResourcesFile parent)
        {
            m_parentResourceFile?.RemoveFormationUnit(this);
            m_parentResourceFile = parent;
            AddFormationToRes();
        }

        public VsResourcesFile GetParentResFile()
        {
            return m_parentResourceFile;
        }

        /// <summary>
        /// Without a spawnable prefab, no networked object is created. ProcessSerializableAction
        /// then relays nothing.
        /// </summary>
        private void InitializeSerializable()
        {
            // Parents with worldPositionStays false, so the networked object takes the holder's
            // transform. It then points back to this unit so received actions can reach
            // ProcessSerializableAction.
            GameObject formationSerializableObject;
            SpawnablePrefab spawnable = GlobalManager.Instance.PhotonNetworkManager.GetSpawnablePrefab();
            if (spawnable != null)
            {
                formationSerializableObject = spawnable.Instantiate(SerializableObjectTypes.Formation);
                m_formationUnitSerializableObjectBehaviour = formationSerializableObject.GetComponent<FormationUnitSerializableObjectBehaviour>();
                m_formationUnitSerializableObjectBehaviour.SetFormationUnit(this);
                m_formationUnitSerializableObjectBehaviour.transform.SetParent(m_apiWorkspaceV2.ApiObjectHolder.transform, false);
                m_formationUnitSerializableObjectBehaviour.gameObject.name = "Networked_" + m_name;
            }
        }

        /// <summary>
        /// Used by SetParentResFile after the old parent is detached. Passing a null parent there
        /// therefore detaches and then logs this error.
        /// </summary>
        public void AddFormationToRes()
        {
            if (m_parentResourceFile == null)
            {
                Debug.LogError("[FormationUnit] Can't add this formation to parent res file (res file is null");
                return;
            }
            m_parentResourceFile.AddFormationUnit(this);
        }

        /// <summary>
        /// Does nothing while the course is playing. Otherwise it writes every import item, grouped
        /// under a single item group, into the instances file.
        /// </summary>
        public void UpdateFormation()
        {
            if (IsPlaying) return;
            
            var items = GetImportItems();
            var rvItemGroup = new RvDEItemGroup();

            foreach (var item in items)
            {
                rvItemGroup.addChild(item);
            }

            VSExportMSZ vsExportMSZ = new VSExportMSZ(rvItemGroup);
            vsExportMSZ.SaveToFile(m_instances);
        }

        /// <summary>
        /// Builds a course from texts only. No folder is created, no .msz is read and DirPath and
        /// InternalObjects stay unassigned, so SetFiles or a folder assignment must come before any
        /// file-based method.
        /// </summary>
        public FormationUnit(string name, string mainText, string secondaryText)
        {
            SetName(name);
            SetDescription(mainText);
            SetDeroule(secondaryText);
            
            m_apiWorkspaceV2 = new ApiWorkspace();
            m_apiWorkspaceV2.Initialize(name, null);

            if (m_apiWorkspaceV2.ApiObjectHolder == null)
            {
                m_apiWorkspaceV2.ApiObjectHolder = new GameObject();
                m_apiWorkspaceV2.ApiObjectHolder.name = m_apiWorkspaceV2.Name;
            }

            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.Formation, null, this);
            
            InitializeSerializable();
        }

        public void SetFormationName(string newName, TMP_InputField inputField)
        { 
            // The new folder is a sibling of the current one, for example renaming "Courses/A" to
            // "B" targets "Courses/B".
            string newFormationPath = Path.Combine(DirPath.Parent.FullName, newName);
            
            // The lock file is removed before the move and is not restored on either path below.
            InternalResourceFile.DestroyLockFile();

            if (!DirPath.Exists)
            {
                // A fresh DirectoryInfo on the same path re-reads the folder state in place of the
                // cached one.
                DirPath = new DirectoryInfo(DirPath.FullName);
            }
            
            // When the name is unchanged, the move is skipped but the name is still set and
            // formation.msz is rewritten.
            if (DirPath.FullName != newFormationPath)
            {
                try
                {
                    DirPath.MoveTo(newFormationPath);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    NotificationManager.Get().CreateNotification(
                        "Erreur en essayant de modifier cette formation, veuillez fermer chaque fenetre windows qui ont accés " +
                        "à cette formation");
                    // On a failed move, the input field shows the old name again and no state is
                    // changed.
                    inputField.text = m_name;
                    return;
                }

                InternalResourceFile.UpdateDirectory(newFormationPath);
            }

            SetName(newName);
            InternalResourceFile.SetActiveFileInfo();
            
            DirPath = new DirectoryInfo(newFormationPath);
            InternalObjects = new DirectoryInfo(Path.Combine(DirPath.FullName, "InternalObjects"));
            // Every path is rebuilt from the new folder rather than moved. For example step "S1"
            // of "Courses/B" now points to "Courses/B/S1" and its resources_instances.msz.
            m_instances = new FileInfo(Path.Combine(DirPath.FullName, "resources_instances.msz"));

            foreach (var step in m_steps)
            {
                step.SetDirectoryPath(new DirectoryInfo(Path.Combine(DirPath.FullName, step.GetName())));
                step.m_instances = new FileInfo(Path.Combine(step.GetDir().FullName, "resources_instances.msz"));
            }

            ExportAsMsz();
        }

        /// <summary>
        /// Both text setters persist at once by rewriting formation.msz.
        /// </summary>
        public void SetFormationMainText(string newMainText)
        {
            SetDescription(newMainText);
            ExportAsMsz();
        }

        public void SetFormationSecondaryText(string newSecondaryText)
        {
            SetDeroule(newSecondaryText);
            ExportAsMsz();
        }

        /// <summary>
        /// Writes one formation item built from this unit into DirPath/formation.msz. DirPath must
        /// be set.
        /// </summary>
        public void ExportAsMsz()
        {
            RvDEFormationItem rvDeFormationItem = new RvDEFormationItem(this);
            RvDEItemGroup rvDeItemGroup = new RvDEItemGroup();
            rvDeItemGroup.addChild(rvDeFormationItem);
            
            FileInfo formationMsz = new FileInfo(Path.Combine(DirPath.FullName, FORMATION_MSZ_NAME));
            
            VSExportMSZ vsExportMSZ = new VSExportMSZ(rvDeItemGroup);
            vsExportMSZ.SaveToFile(formationMsz);
        }

        /// <summary>
        /// Returns null without touching m_steps when a folder of that name already exists, so a
        /// duplicate step name gives null to the caller.
        /// </summary>
        public FormationStep CreateFormationStep(string dirName)
        {
            DirectoryInfo step = new DirectoryInfo(Path.Combine(DirPath.FullName, dirName));
            if (step.Exists)
                return null;

            Directory.CreateDirectory(step.FullName);

            FormationStep formationStep = new FormationStep(step, this);
            m_steps.Add(formationStep);
            return formationStep;
        }

        /// <summary>
        /// Clears every model the formation manager holds before loading this course's models.
        /// IsLoading is raised only when an instances file is known.
        /// </summary>
        private async void LoadAllModels()
        {
            GlobalManager.Instance.FormationManager.UnloadAllModels();
            
            if (m_instances != null)
            {
                IsLoading = true;
                
                await GlobalManager.Instance.SessionManager.LoadModelDatabaseFormation(this);
            }
        }

        public void LoadAllElements()
        {
            // LoadAllModels is async void and is not awaited, so API items are displayed while
            // model loading may still be running.
            LoadAllModels();
            LoadAllApiItems();
        }

        public void ReloadAPIItems()
        {
            UnLoadAPIItems();
            LoadAllApiItems();
        }

        /// <summary>
        /// API items are displayed only when an instances file is known. UnLoadAPIItems applies the
        /// same condition.
        /// </summary>
        private void LoadAllApiItems()
        {
            if (m_instances != null)
            {
                ApiWorkspace.DisplayAll();
            }
        }

        public void UnloadAllElements()
        {
            UnloadAllModels();
            UnLoadAPIItems();
        }

        /// <summary>
        /// Cancels every import, then waits synchronously in a loop with no yield until the
        /// cancellations have drained the display queues.
        /// </summary>
        public void UnloadAllModels()
        {
            var items = GetImportItems();
            foreach (VsImportItem item in items)
            {
                item.CancelImportFormation("[FormationUnit] Unload Models");
            }

            bool allFinished = false;

            while (!allFinished)
            {
                // Despite its name, anyRunning stays true only when no import item's queue holds a
                // non-null display context. That case is the one that ends the loop.
                bool anyRunning = true;
                
                foreach (var importItem in items)
                {
                    foreach (var displayContext in importItem.m_loadingItemsDisplayContextsQueue)
                    {
                        if (displayContext != null)
                        {
                            anyRunning = false;
                            break;
                        }
                    }

                    if (!anyRunning)
                    {
                        break;
                    }
                }

                if (anyRunning)
                {
                    allFinished = true;
                }
            }
            
            // Both flags are cleared, so a later AddApiItemToFormation will not display items
            // until loading sets HasLoaded again.
            IsLoading = false;
            HasLoaded = false;
        }

        public void UnLoadAPIItems()
        {
            if (m_instances != null)
            {
                ApiWorkspace.UnDisplayAll();
            }
        }

        /// <summary>
        /// Keeps the given list itself as m_steps, and requests one episode vignette per step.
        /// </summary>
        public void SetFormationSteps(List<FormationStep> formationStep)
        {
            m_steps = formationStep;
            foreach (var step in formationStep)
            {
                GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.Episode, null, step);
            }
        }
        
        /// <summary>
        /// Binds the unit to an existing course folder. When a file is missing, the error is logged
        /// and the previous value of that field is kept.
        /// </summary>
        public void SetFiles(VsResourcesFile parent)
        {
            SetParentResFile(parent);
            FileInfo instances = new FileInfo(Path.Combine(DirPath.FullName, "resources_instances.msz"));
            if (instances.Exists)
            {
                m_instances = instances; 
            }
            else
            {
                UnityEngine.Debug.LogError("Couldn't find file at : " + instances.FullName);
            }

            FileInfo res = new FileInfo(Path.Combine(DirPath.FullName, "resources.vsres"));
            if (res.Exists)
            {
                InternalResourceFile = new VsResourcesFile(res.FullName);
            }
            else
            {
                UnityEngine.Debug.LogError("Couldn't find file at : " + res.FullName);
            }
            
            // As in the directory constructor, this throws if the folder has no InternalObjects
            // subfolder.
            InternalObjects = DirPath.GetDirectories("InternalObjects")[0];
            LoadItemsFromMsz();
        }

        public void QuitEpisode()
        {
            if (m_activeStep == null)
            {
                return;
            }

            m_activeStep.Quit();
            
            m_activeStep = null;
        }

        protected override void SaveData()
        {
            SaveFormation();
        }

        /// <summary>
        /// The lock is released only when this client holds it. Then the course's models and API
        /// items are unloaded.
        /// </summary>
        public void QuitFormation()
        {
            QuitEpisode();
            
            if (InternalResourceFile.IsLockedByMe())
            {
                InternalResourceFile.DestroyLockFile();
            }

            UnloadAllElements();
        }

        /// <summary>
        /// Unlike QuitFormation, the lock file is destroyed without the ownership check. The parent
        /// resource file must be set, or the removal below throws.
        /// </summary>
        public void DeleteFormation()
        {
            QuitFormation();
            InternalResourceFile.DestroyLockFile();

            // Destroying the holders removes the scene objects of the course and of every step
            // before the folder is deleted recursively.
            UnityEngine.Object.Destroy(ApiWorkspace.ApiObjectHolder);
            
            foreach (var step in m_steps)
            {
                UnityEngine.Object.Destroy(step.ApiWorkspace.ApiObjectHolder);
            }
            
            m_parentResourceFile.RemoveFormationUnit(this);
            Directory.Delete(DirPath.FullName, true);

        }

        /// <summary>
        /// Matches by file name only against the files in InternalObjects. A model with the same
        /// name from any other folder counts as contained.
        /// </summary>
        public bool ContainsItem(VsImportItem item)
        {
            FileInfo itemFile = new FileInfo(item.ModelPath);
            foreach (var objectFile in InternalObjects.GetFiles())
            {
                if (objectFile.Name == itemFile.Name)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Adds a copy, never the given item, built with the constructor of its concrete type and
        /// tagged as formation data. Unsupported types log and return null.
        /// </summary>
        public RvDEItemAPI AddApiItemToFormation(RvDEItemAPI item, bool loadModel = false)
        {
            RvDEItemAPI apiItemCopy;
            switch (item)
            {
                case RvDESensorItem sensorItem:
                    apiItemCopy = new RvDESensorItem(sensorItem, false, VsImportItem.VSItemDataType.Formation);
                    break;
                case RvDESignalItem signalItem:
                    apiItemCopy = new RvDESignalItem(signalItem, false, VsImportItem.VSItemDataType.Formation);
                    break;
                case RvDECameraItem cameraItem:
                    apiItemCopy = new RvDECameraItem(cameraItem, false, VsImportItem.VSItemDataType.Formation);
                    break;
                case RvDELightItem lightItem:
                    apiItemCopy = new RvDELightItem(lightItem, false, VsImportItem.VSItemDataType.Formation);
                    break;
                case RvAudioSourceItem audioSourceItem:
                    apiItemCopy = new RvAudioSourceItem(audioSourceItem, InternalResourceFile, false, VsImportItem.VSItemDataType.Formation);
                    // Audio sources also carry their external file into this course's resource
                    // file.
                    InternalResourceFile.TryAddAudioSourceExternalFileFromData(audioSourceItem, (RvAudioSourceItem)apiItemCopy);
                    break;
                default:
                    Debug.LogError("[Formation] Erreur de type d'objet API, impossible d'ajouter");
                    return null;
            }

            // The first item added with loadModel to a course that has no items, alea items or
            // import items marks the course as loaded, so that item is displayed at once.
            if (loadModel && m_items.Count == 0 && m_aleaItems.Count == 0 && m_importItems.Count == 0)
            {
                HasLoaded = true;
            }

            // The copy gets a fresh id from this course's workspace and is bound to this course's
            // resource file before it is registered.
            apiItemCopy.SetApiId(m_apiWorkspaceV2.GetNextId());
            apiItemCopy.SetResFile(InternalResourceFile);
            apiItemCopy.FormationData = this;
            AddAPIItem(apiItemCopy);
            if (HasLoaded)
            {
                ApiWorkspace.Display(apiItemCopy);
            }
            
            return apiItemCopy;
        }

        /// <summary>
        /// The item is first removed from every step, then from the course by kind, and the course
        /// is saved in all cases, including when nothing matched.
        /// </summary>
        public void RemoveItemFromFormation(RvDEItem item)
        {
            bool found = false;
            foreach (var step in m_steps)
            {
                step.RemoveFromEpisode(item);
            }

            switch (item)
            {
                case VsImportItem model:
                {
                    if (GetImportItems().Contains(model))
                    {
                        GetImportItems().Remove(model);
                        model.CancelImportFormation("[FormationUnit] Remove From Formation");
                    }

                    // The model file is shared by every import item with the same ModelPath, so it
                    // is deleted only when no remaining item uses that path.
                    foreach (var item2 in GetImportItems())
                    {
                        if (model.ModelPath.Equals(item2.ModelPath))
                        {
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        // The deletion runs as a coroutine so a file still held open can be
                        // retried, here up to 100 times at 1-second intervals.
                        GlobalManager.Instance.StartCoroutine(DeleteFileWithRetry(
                            Path.Combine(DirPath.FullName, InternalResourceFile.GetDataTypeLocalPath(VsResourcesFile.DataType.InternalObjects),
                            model.ModelPath), 100, 1f));
                    }

                    break;
                }
                case RvDEItemAPI apiItem:
                {
                    // An audio source's external file is removed before the item leaves the
                    // workspace.
                    if (apiItem is RvAudioSourceItem audioSource)
                    {
                        audioSource.RemoveAudioSourceExternalFile();
                    }
                    ApiWorkspace.RemoveApiItem(apiItem, true);
                    break;
                }
                case IRvAleaItem aleaItem:
                {
                    if (!m_aleaItems.Contains(aleaItem))
                    {
                        Debug.LogError("[Formation][Formation] Trying to remove item from API");
                    }
                    else
                    {
                        m_aleaItems.Remove(aleaItem);
                    }
                    break;
                }
                default:
                    if (GetItems().Contains(item))
                        GetItems().Remove(item);
                    break;
            }

            SaveFormation();
        }

        /// <summary>
        /// Each pass either waits out a lock, deletes the file, or ends because the file is absent.
        /// An IOException is logged and retried after the delay. After maxRetries passes without
        /// success it logs a final error.
        /// </summary>
        IEnumerator DeleteFileWithRetry(string path, int maxRetries, float delay)
        {
            for (int i = 0; i < maxRetries; i++)
            {
                if (IsFileLocked(path))
                {
                    yield return new WaitForSeconds(delay);
                    continue;
                }

                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                        yield break; // Exit the coroutine if the file is successfully deleted
                    }
                    else
                    {
                        yield break; // Exit the coroutine as there's no file to delete
                    }
                }
                catch (IOException ex)
                {
                    Debug.LogError($"IOException: {ex.Message}");
                }

                yield return new WaitForSeconds(delay); // Wait before retrying
            }

            Debug.LogError("Failed to delete file after multiple attempts.");
        }

        /// <summary>
        /// An exclusive open with FileShare.None fails while any other handle is open on the file.
        /// The handle is released right away by the using block.
        /// </summary>
        bool IsFileLocked(string filePath)
        {
            try
            {
                using (var stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false; // File is not locked if we could open it
                }
            }
            catch (IOException)
            {
                return true; // File is locked
            }
        }

        /// <summary>
        /// Deletes the step's folder and scene objects, then rewrites formation.msz.
        /// </summary>
        public void RemoveEpisode(FormationStep step)
        {
            Directory.Delete(step.GetDir().FullName, true);
            m_steps.Remove(step);
            UnityEngine.Object.Destroy(step.ApiWorkspace.ApiObjectHolder);
            ExportAsMsz();
        }

        public void OpenFormation()
        {
            // Makes this course's workspace the target of later API actions, and of its elements'
            // display, which registers each object in the current workspace.
            GlobalManager.Instance.APIManager.CurrentApiWorkspace = ApiWorkspace;
            LoadAllElements();

            // Binds each alea item to this course so that it acts on the course's own data.
            foreach (var aleaItem in GetAleasItems())
            {
                aleaItem.SetFormationDataInUse(this);
            }
        }

        /// <summary>
        /// Searches only the active step when one is set, with no fallback to the course. Returns
        /// null when no uuid matches.
        /// </summary>
        public IRvAleaItem GetAleaItemWithUuid(string uuid)
        {
            if (m_activeStep != null)
            {
                Debug.Log("[Formation][Network] Get : Alea : Searching in active step : " + m_activeStep.GetName());
                return m_activeStep.GetAleasItems().FirstOrDefault(a => a.Uuid == uuid);
            }
            else
            {
                Debug.Log("[Formation][Network] Get : Alea : Searching in active formation unit : " + GetName());
                return GetAleasItems().FirstOrDefault(a => a.Uuid == uuid);
            }
        }

        /// <summary>
        /// The course's own elements are unloaded first. The workspace is switched before the step
        /// loads, so the step's objects register in its own workspace.
        /// </summary>
        private void LoadEpisode(FormationStep formationStep)
        {
            UnloadAllElements();
            
            m_activeStep = formationStep;
            GlobalManager.Instance.APIManager.CurrentApiWorkspace = m_activeStep.ApiWorkspace;
            m_activeStep.LoadEpisode();

            foreach (var aleaItem in m_activeStep.GetAleasItems())
            {
                aleaItem.SetFormationDataInUse(m_activeStep);
            }
        }

        public FormationStep GetCurrentStep()
        {
            return m_activeStep;
        }

        /// <summary>
        /// The previous episode is quit only when quitPreviousEpisode is set and the new step is
        /// null. A non-null replacement just overwrites m_activeStep.
        /// </summary>
        public void SetCurrentEpisode(FormationStep formationStep, bool quitPreviousEpisode)
        {
            if (quitPreviousEpisode && formationStep == null)
            {
                QuitEpisode();
            }

            m_activeStep = formationStep;
        }

        /// <summary>
        /// Both notifications are only relayed to every step.
        /// </summary>
        public override void ChangedAudioSourceExternalFile(RvAudioSourceItem audioSourceItem)
        {
            foreach (FormationStep step in m_steps)
            {
                step.ChangedAudioSourceExternalFile(audioSourceItem);
            }
        }

        public override void ChangedFormationItemName(RvDEItemAPI item)
        {
            foreach (FormationStep step in m_steps)
            {
                step.ChangedFormationItemName(item);
            }
        }
        
        /// <summary>
        /// Set after each processed action so the networked behaviour can read which action and
        /// which alea item to send.
        /// </summary>
        public FormationSerializableAction CurrentSerializableAction { get; private set; }
        public IRvAleaItem CurrentAleaItemProcessed { get; private set; }

        public override void ProcessSerializableAction(FormationSerializableAction action, IRvAleaItem aleaItemToProcess = null)
        {
            // Open and Close stop an initialization pass still running for previously loaded data
            // before new data is loaded or everything is unloaded.
            if (m_serializableObjectsInitialization != null &&
                (action == FormationSerializableAction.Open || action == FormationSerializableAction.Close))
            {
                GlobalManager.StopChildCoroutine(m_serializableObjectsInitialization);
            }
            
            switch (action)
            {
                case FormationSerializableAction.Open :
                {
                    Debug.Log("[Formation][Debug] Open");
                    // With an active step, Open loads that step instead of the course and leaves
                    // ActiveFormation unchanged.
                    if (m_activeStep != null)
                    {
                        LoadEpisode(m_activeStep);
                        AddSerializables(m_activeStep);
                    }
                    else
                    {
                        OpenFormation();
                        AddSerializables(this);
                        ActiveFormation = this;
                    }
                } break;
                case FormationSerializableAction.Close :
                {
                    Debug.Log("[Formation][Debug] Close");
                    QuitFormation();
                    ActiveFormation = null;
                } break;
                case FormationSerializableAction.Play :
                {
                    Debug.Log("[Formation][Debug] Play");
                    if (m_activeStep != null)
                    {
                        m_activeStep.StartPlay();
                        OnFormationEpisodeLaunched?.Invoke();
                    }
                    else
                    {
                        Debug.LogError("[Formation][Serialization] Entering PlayMode but no active Step.");
                    }
                } break;
                case FormationSerializableAction.Stop :
                {
                    Debug.Log("[Formation][Debug] Stop");
                    if (m_activeStep != null)
                    {
                        m_activeStep.StopPlay();
                        OnFormationEpisodeStopped?.Invoke();
                    }
                    else
                    {
                        Debug.LogError("[Formation][Serialization] Stopping PlayMode but no active Step.");
                    }
                } break;
                case FormationSerializableAction.HazardActivation :
                {
                    // Hazard actions do nothing when no alea item is passed.
                    aleaItemToProcess?.OnActivation();
                } break;
                case FormationSerializableAction.HazardDeactivation :
                {
                    aleaItemToProcess?.OnDeactivation();
                } break;
                case FormationSerializableAction.HazardReset :
                {
                    aleaItemToProcess?.Reset();
                } break;
                case FormationSerializableAction.None :
                    break;
                default:
                    // An undefined value throws before the action is recorded or relayed.
                    throw new ArgumentOutOfRangeException(nameof(action), action, null);
            }

            CurrentSerializableAction = action;
            CurrentAleaItemProcessed = aleaItemToProcess;

            // Only the owner of the networked object raises the flag, so a client applying a
            // received action does not send it back.
            if (m_formationUnitSerializableObjectBehaviour != null && m_formationUnitSerializableObjectBehaviour.IsMine)
            {
                m_formationUnitSerializableObjectBehaviour.RaiseEventMessageFlag();
            }
        }

        /// <summary>
        /// Kept so Open and Close in ProcessSerializableAction can stop a pass that is still
        /// running.
        /// </summary>
        private IEnumerator m_serializableObjectsInitialization = null; 
        
        /// <summary>
        /// Starts nothing outside a Photon room or when the workspace has no API items.
        /// </summary>
        private void AddSerializables(FormationData formationData)
        {
            if (!Photon.Pun.PhotonNetwork.InRoom)
            {
                return;
            }

            if (formationData.ApiWorkspace.ApiItems.Count == 0)
            {
                return;
            }

            m_serializableObjectsInitialization = SerializableObjectsInitialization(formationData);
            GlobalManager.StartChildCoroutine(m_serializableObjectsInitialization);
        }

        /// <summary>
        /// Attaches a networked behaviour to each savable API object. Ids whose object is still
        /// null are retried every 0.5 seconds, so the pass runs until all are done or it is
        /// stopped.
        /// </summary>
        private IEnumerator SerializableObjectsInitialization(FormationData formationData)
        {
            var waitBetweenTwoChecks = new WaitForSeconds(0.5f);
            int serializablesCount = formationData.ApiWorkspace.SavableApiSubDictionary.Count;
            var itemsCount = formationData.ApiWorkspace.ApiItems.Count;
            // Waits once, not repeatedly, when fewer savable entries than items exist yet. For
            // example 3 of 5 gives one 0.5-second delay before the keys are read.
            if (serializablesCount < itemsCount)
            {
                yield return waitBetweenTwoChecks;
            }
            
            
            // Ids added to the dictionary after this snapshot are not processed by this pass.
            var serializableToProcessIds = formationData.ApiWorkspace.SavableApiSubDictionary.Keys.ToList();

            while (serializableToProcessIds.Count > 0)
            {
                var processedIds = new List<long>();
                foreach (var id in serializableToProcessIds.ToList())
                {
                    var serializableApiItem = formationData.ApiWorkspace.SavableApiSubDictionary[id];
                    
                    if (serializableApiItem != null)
                    {
                        var network = serializableApiItem.gameObject.AddComponent<FormationApiObjectSerializableObjectBehaviour>();
                        network.InitializeSerializableParameters(false, 0, false, true, false, true, false);
                        var serializableApiComponents = new List<MonoBehaviour>();

                        // Signals register themselves as the runtime component to synchronize.
                        // Every other savable object gets an empty component list.
                        if (serializableApiItem is APISignal serializedSignal)
                        {
                            serializableApiComponents.Add(serializedSignal);
                            serializedSignal.SetSerializableObjectForFormation(network);
                            network.InitializeRuntimeNetworkComponents(serializableApiComponents);
                        }
                        else
                        {
                            network.InitializeRuntimeNetworkComponents(serializableApiComponents);
                        }

                        processedIds.Add(id);
                    }
                }

                // Processed ids are removed after the loop so the list is not changed while it is
                // enumerated.
                foreach (var id in processedIds)
                {
                    serializableToProcessIds.Remove(id);
                }
                
                yield return waitBetweenTwoChecks;
            }
        }
    }
}
