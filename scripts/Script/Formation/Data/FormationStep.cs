/*
 * Represents one episode of a parent training unit. It owns a folder holding a
 * resources_instances.msz file, plus an API workspace nested inside the parent's workspace, and it
 * uses the import, API and hazard item lists it inherits from FormationData. Construction sets the
 * parent and workspace first, then either writes an empty msz or loads items from the existing
 * one. Starting play resets hazards, snapshots every import item's state and teleports the user to
 * the starting point. Stopping play restores those snapshots, so StartPlay must run before
 * StopPlay. Item edits rewrite the msz through SaveEpisode, while name, text and starting-point
 * edits are exported through the parent unit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.Formation.Data.Aleas;
using Script.Formation.IHM;
using static Script.General.AppState;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Interfaces;
using Script.ViSuAPI;
using TMPro;
using Unity.Mathematics;
using UnityEngine;

namespace Script.Formation.Data
{
    public class FormationStep : FormationData, IItemVignettable
    {
        public FormationUnit ParentFormationUnit { get; private set; }

        /// <summary>
        /// The episode folder. It is replaced by a new DirectoryInfo when the episode is renamed,
        /// and SetEpisodeName needs it, along with its parent folder, to be non-null.
        /// </summary>
        private DirectoryInfo DirPath;
        public DirectoryInfo InternalObjects;
        
        public void SetDirectoryPath(DirectoryInfo newDirPath)
        {
            DirPath = newDirPath;
        }

        public DirectoryInfo GetDir()
        {
            return DirPath;
        }
        
        private PossibleStates m_pointDeDepartAppState;
        /// <summary>
        /// Positive infinity marks a starting position that has not been assigned yet.
        /// SetPointDeDepartPosition, SetTextFormationStep or SetPointDeDepartByFlag give it a real
        /// value.
        /// </summary>
        private Vector3 m_pointDeDepartPosition = Vector3.positiveInfinity;
        
        /// <summary>
        /// Holds one snapshot per import item. KeepInMemoryDefaultModelsStates fills it when play
        /// starts, and ReloadEpisode reads it back when play stops.
        /// </summary>
        private Dictionary<VsImportItem, VsImportItem.SavedState> m_episodeEditSavedStates = new();

        /// <summary>
        /// Loads the step from an existing folder. The folder name becomes the step name, and its
        /// msz file is created if absent, once the step has its parent and workspace, which its
        /// items are read into.
        /// </summary>
        public FormationStep(DirectoryInfo dir, FormationUnit parentFormationUnit)
        {
            SetName(dir.Name);
            DirPath = dir;
            InternalResourceFile = parentFormationUnit.InternalResourceFile;
            // CreateFormationStep sets ParentFormationUnit and the workspace before the msz is
            // read, so loaded items find both in place.
            CreateFormationStep(parentFormationUnit);
            CreateOrLoadMsz(dir.FullName);
        }

        /// <summary>
        /// This constructor assigns no folder and no msz file. The loading methods that check
        /// m_instances do nothing until SetFiles supplies a folder.
        /// </summary>
        public FormationStep(FormationUnit parentFormationUnit, string name)
        {
            SetName(name);
            CreateFormationStep(parentFormationUnit);
        }

        /// <summary>
        /// Both constructors call SetName before this method, because the workspace is initialised
        /// with m_name. If Initialize leaves ApiObjectHolder null, a fresh GameObject named after
        /// the workspace becomes the holder. A vignette of type Episode is then requested with this
        /// step as its reference.
        /// </summary>
        private void CreateFormationStep(FormationUnit parentFormationUnit)
        {
            ParentFormationUnit = parentFormationUnit;
            m_apiWorkspaceV2 = new ApiWorkspace();
            m_apiWorkspaceV2.Initialize(m_name, parentFormationUnit.ApiWorkspace);
            if (m_apiWorkspaceV2.ApiObjectHolder == null)
            {
                m_apiWorkspaceV2.ApiObjectHolder = new GameObject();
                m_apiWorkspaceV2.ApiObjectHolder.name = m_apiWorkspaceV2.Name;
            }
            
            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(
                VignetteGestionManager.TypeVignette.Episode, null, this
            );

        }

        /// <summary>
        /// Attaches a folder to a step built without one. ParentFormationUnit must already be set,
        /// since the resource file is copied from it.
        /// </summary>
        public void SetFiles(DirectoryInfo dir)
        {
            InternalResourceFile = ParentFormationUnit.InternalResourceFile;
            SetName(dir.Name);
            DirPath = dir;
            
            
            CreateOrLoadMsz(dir.FullName);
            
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and the load may still be running
        /// when the constructor returns. Errors are only logged. A missing file is created holding
        /// an empty item group, while an existing file is loaded.
        /// </summary>
        private async void CreateOrLoadMsz(string input)
        {
            try
            {
                FileInfo fileMsz = new FileInfo(Path.Combine(input, "resources_instances.msz"));
                if (!fileMsz.Exists)
                {
                    m_instances = fileMsz;
                    new VSExportMSZ(new RvDEItemGroup()).SaveToFile(m_instances);
                }
                else
                {
                    m_instances = fileMsz;
                    await LoadItemsFromMszAsync();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public void SetTextFormationStep(string name, string mainText, string secondaryText,
            Vector3 pointDeDepartVector3, byte pointDepartAppState) {
            SetName(name);
            SetDescription(mainText);
            SetDeroule(secondaryText);
            SetPointDeDepartPosition(pointDeDepartVector3);
            // The byte is cast straight to PossibleStates, so its value must match an enum member.
            SetPointDeDepartAppState((PossibleStates)pointDepartAppState);
        }

        #region Episode Events and behaviour

        /// <summary>
        /// LoadModels is not awaited, so the API items are displayed while the model database may
        /// still be loading.
        /// </summary>
        public async void LoadEpisode() {
            LoadModels();
            LoadAllApiItems();
        }

        public async void LoadModels() {
            if (m_instances != null) {
                // IsLoading is raised here but is not cleared in this class, except by Quit.
                IsLoading = true;
                await GlobalManager.Instance.SessionManager.LoadModelDatabaseFormation(this);
            }
        }

        public void ReloadAPIItems() {
            // Items are hidden before being redisplayed, so the same item is not displayed twice.
            UnLoadAPIItems();
            LoadAllApiItems();
        }
        private void LoadAllApiItems() {
            if (m_instances != null) {
                ApiWorkspace.DisplayAll();
            }
        }

        public void UnLoadAPIItems() {
            if (m_instances != null) {
                ApiWorkspace.UnDisplayAll();
            }
        }

        /// <summary>
        /// Each hazard is reset through the parent unit before the snapshot is taken. The starting
        /// position is passed both as the target and as the point to face, together with the stored
        /// app state.
        /// </summary>
        public void StartPlay() {
            foreach (IRvAleaItem currentAleaItem in GetAleasItems()) {
                ProcessSerializableAction(FormationSerializableAction.HazardReset, currentAleaItem);
            }
            IsPlaying = true;
            KeepInMemoryDefaultModelsStates();
            GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(m_pointDeDepartPosition, m_pointDeDepartPosition, (GameObject)null, "", GetPointDeDepartAppState());
        }

        /// <summary>
        /// Hazards are reset again and tooltips leave edit mode before the saved states are
        /// restored.
        /// </summary>
        public void StopPlay() {
            foreach (IRvAleaItem currentAleaItem in GetAleasItems()) {
                ProcessSerializableAction(FormationSerializableAction.HazardReset, currentAleaItem);
            }
            
            Tooltip3D.ExitEditMode(GetImportItems());
            ReloadEpisode();
            
            IsPlaying = false;
        }

        public void KeepInMemoryDefaultModelsStates() {
            // The dictionary is cleared first, so snapshots of items that have since been removed
            // do not linger.
            m_episodeEditSavedStates.Clear();
            foreach(var importItem in m_importItems) {
                (var groupLinkedInfos1, var groupLinkedInfos2) = importItem.MainGroupModelInfos;
                // The snapshot covers the game objects of both halves of the item's main group
                // pair.
                var modelInfoGroup = (groupLinkedInfos1.gameObject, groupLinkedInfos2.gameObject);
                var savedState = VsImportItem.CreateSavedStateForGroup(importItem.ItemGroupLinked, modelInfoGroup, "EditSavedState");
                m_episodeEditSavedStates[importItem] = savedState;
            } 
        }
        
        /// <summary>
        /// Every current import item must have a snapshot from KeepInMemoryDefaultModelsStates. An
        /// item added after play started has no key, and the dictionary lookup then throws. The API
        /// workspace is redisplayed afterwards so API items return to their displayed state.
        /// </summary>
        public async void ReloadEpisode() {

            foreach(var importItem in m_importItems) {
                importItem.ApplySavedState(importItem.ItemGroupLinked, m_episodeEditSavedStates[importItem]);
            } 
            
            m_apiWorkspaceV2.UnDisplayAll();
            m_apiWorkspaceV2.DisplayAll();
        }
        
        /// <summary>
        /// Builds a single group from the import items, the API workspace keys and each hazard's
        /// RvItem, then overwrites the msz with it. When CanBeSaved is false, nothing is written.
        /// </summary>
        public void SaveEpisode()
        {
            if (!CanBeSaved) return;
            
            List<VsImportItem> importItems = GetImportItems();
            RvDEItemGroup groupToSave = new RvDEItemGroup();
            
            foreach (var item in importItems)
            {
                groupToSave.addChild(item);
            }
            
            foreach (var apiItem in ApiWorkspace.ApiItems)
            {
                groupToSave.addChild(apiItem.Key);
            }
            
            foreach (var aleaItem in m_aleaItems)
            {
                groupToSave.addChild(aleaItem.RvItem);
            }
            
            new VSExportMSZ(groupToSave).SaveToFile(m_instances);
        }

        #endregion

        #region Episode Functions which call Formation Function

        public void QuitEpisode()
        {
            ParentFormationUnit.QuitEpisode();
        }

        /// <summary>
        /// Only import items that still have a display context have their import cancelled. The
        /// loading flags are reset so that a later load starts from scratch.
        /// </summary>
        public void Quit()
        {
            IsPlaying = false;
            foreach (var importItem in GetImportItems())
            {
                if (importItem.MainDisplayContext != null)
                    importItem.CancelImportFormation("[FormationUnit] Quit Episode");
            }
            ApiWorkspace.UnDisplayAll();
            IsLoading = false;
            HasLoaded = false;
        }

        protected override void SaveData() {
           SaveEpisode();
        }
        /// <summary>
        /// An import item is also added to the parent unit if the unit lacks it, which keeps the
        /// episode's import items a subset of the unit's. Items of any other type go to m_items and
        /// trigger no save.
        /// </summary>
        public void AddToEpisode(RvDEItem item)
        {
            switch (item)
            {
                case VsImportItem vsImportItem:
                    if (!ParentFormationUnit.ContainsItem(vsImportItem))
                        ParentFormationUnit.AddImportItemToFormationData(vsImportItem);
                    AddImportItemToFormationData(vsImportItem, true);
                    SaveEpisode();
                    break;
                case RvDEItemAPI RvDeItemApi:
                    AddAPIItemToEpisode(RvDeItemApi);
                    SaveEpisode();
                    break;
                case IRvAleaItem aleaItem:
                    AddAleaItem(aleaItem);
                    SaveEpisode();
                    break;
                default:
                    m_items.Add(item);
                    break;
            }  
        }
        
        /// <summary>
        /// Creates an episode-owned copy of the unit's item. For example, passing an RvDELightItem
        /// yields a new RvDELightItem built with the flag true. Signal copies take no flag, and
        /// audio copies also receive the resource file. Any other type is logged and null is
        /// returned, with nothing added or displayed.
        /// </summary>
        public RvDEItemAPI AddAPIItemToEpisode(RvDEItemAPI item) {

            RvDEItemAPI episodeItem = item switch {
                RvDESensorItem sensorItem => new RvDESensorItem(sensorItem, true),
                RvDESignalItem signalItem => new RvDESignalItem(signalItem),
                RvDECameraItem CameraItem => new RvDECameraItem(CameraItem, true),
                RvDELightItem lightItem => new RvDELightItem(lightItem, true),
                RvAudioSourceItem audioItem => new RvAudioSourceItem(audioItem, InternalResourceFile, true),
                _ => null,
            };

            if (episodeItem == null) {
                Debug.LogError($"[Formation] Erreur de type d'objet API, impossible d'ajouter");
                return null;
            }
            
            episodeItem.SetResFile(InternalResourceFile);
            episodeItem.FormationData = this;
            AddAPIItem(episodeItem);
            ApiWorkspace.Display(episodeItem);
            return episodeItem;
        }
        /// <summary>
        /// A null item is logged and nothing is saved. Every other path ends with SaveEpisode,
        /// except the API case that finds no match.
        /// </summary>
        public void RemoveFromEpisode(RvDEItem item) {
            if (item == null)
            {
                Debug.LogError("[Formation][Episode] Trying to remove null item");
                return;
            }

            switch (item)
            {
                case VsImportItem vsImportItem:
                    // When the exact instance is not in the list, a match is looked up by UUID
                    // instead. If several items share the UUID, the loop keeps the last index.
                    if (!m_importItems.Remove(vsImportItem))
                    {
                        int index = -1;
                        for (int i = 0; i < m_importItems.Count; i++)
                        {
                            if (vsImportItem.GetUuid() == m_importItems[i].GetUuid())
                            {
                                index = i;
                            }
                        }
                        vsImportItem.CancelImportFormation("Remove From Episode 1");
                        // When the passed instance has no display context, the stored instances
                        // with the same UUID have their import cancelled instead.
                        if (vsImportItem.MainDisplayContext == null)
                        {
                            foreach (VsImportItem item1 in GetImportItems())
                            {
                                if (item1.GetUuid() == vsImportItem.GetUuid())
                                {
                                    item1.CancelImportFormation("Remove From Episode 2");
                                }
                            }
                        }
                        
                        if (index != -1)
                        {
                            m_importItems.RemoveAt(index);
                        }
                    }
                    else
                    {
                        vsImportItem.CancelImportFormation("Remove From Episode 3");
                    }
                    break;
                case RvDEItemAPI rvApiItem:
                {
                    // The match is made by UUID rather than by reference, because the workspace
                    // holds the episode's copies made in AddAPIItemToEpisode.
                    RvDEItemAPI apiItemToRemove = ApiWorkspace.ApiItems.Keys.ToList()
                        .FirstOrDefault(item => item.GetUuid() == rvApiItem.GetUuid());
                    if (apiItemToRemove == null)
                        return;
                    ApiWorkspace.RemoveApiItem(apiItemToRemove, true);
                    break;
                }
                case IRvAleaItem rvAleaItem:
                    if (m_aleaItems.Contains(rvAleaItem))
                    {
                        m_aleaItems.Remove(rvAleaItem);
                    }
                    break;
                default:
                    m_items.Remove(item);
                    break;
            }

            SaveEpisode();
        }

        #endregion

        #region Episode info functions (description date...)

        public void SetEpisodeName(string newName, TMP_InputField inputField) {
            // The new folder is a sibling of the current one. For example, renaming inside
            // units/U1 targets units/U1/newName.
            string dirPath = Path.Combine(DirPath.Parent.FullName, newName);
            // DirectoryInfo caches its state, so a new instance is created to re-read the folder
            // before it is compared and moved.
            if (!DirPath.Exists)
            {
                DirPath = new DirectoryInfo(DirPath.FullName);
            }

            if (DirPath.FullName != dirPath)
            {
                try
                {
                    DirPath.MoveTo(dirPath);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    NotificationManager.Get().CreateNotification("Erreur en essayant de modifier cet épisode, veuillez fermer chaque fenetre windows qui ont accés à cet épisode");
                    inputField.text = m_name;
                    return;
                }
            }

            SetName(newName);
            DirPath = new DirectoryInfo(dirPath);
            // The msz path must follow the moved folder, otherwise later saves would target the
            // old location.
            m_instances = new FileInfo(Path.Combine(DirPath.FullName, "resources_instances.msz"));
            ParentFormationUnit.ExportAsMsz();
            // Only the vignettes of this unit whose reference is this step are relabelled.
            foreach (EpisodeVignette vignette in GlobalManager.Instance.VignetteGestionManager.GetListEpisodeVignettesByFormation(ParentFormationUnit))
            {
                if (vignette.RefEpisode == this)
                {
                    vignette.SetLabelName(newName);
                }
            }
        }

        public void SetEpisodeMainText(string newMainText) {
            SetDescription(newMainText);
            ParentFormationUnit.ExportAsMsz();
        }

        public void SetEpisodeSecondaryText(string newSecondaryText) {
            SetDeroule(newSecondaryText);
            ParentFormationUnit.ExportAsMsz();
        }
        
        public Vector3 GetPointDeDepartPosition() { return m_pointDeDepartPosition; }
        public void SetPointDeDepartPosition(Vector3 newPos) { m_pointDeDepartPosition = newPos; }
        
        public PossibleStates GetPointDeDepartAppState() { return m_pointDeDepartAppState; }
        public void SetPointDeDepartAppState(PossibleStates newAppState) { m_pointDeDepartAppState = newAppState; }
        
        /// <summary>
        /// Sets the state and position together and then exports the parent unit once.
        /// </summary>
        public void SetPointDeDepartByFlag(Vector3 newPos, PossibleStates newAppState) {
            SetPointDeDepartAppState(newAppState);
            SetPointDeDepartPosition(newPos);
            ParentFormationUnit.ExportAsMsz();
        }

        #endregion
        
        #region Alea
        
        public override void ProcessSerializableAction(FormationSerializableAction action, IRvAleaItem aleaItemToProcess = null)
        {
            // Hazard actions are handled by the parent unit. When there is no parent, nothing
            // happens.
            ParentFormationUnit?.ProcessSerializableAction(action, aleaItemToProcess);
        }
        
        /// <summary>
        /// Locates the episode copy that shares the unit item's UUID and points its default audio
        /// path at the unit item's file. If no item matches, nothing happens. A match of another
        /// type is logged and left unchanged.
        /// </summary>
        public override void ChangedAudioSourceExternalFile(RvAudioSourceItem formationUnitAudioSourceItem)
        {
            var apiItemWithSameUuid = ApiWorkspace.ApiItems.Keys.ToList().FirstOrDefault(item => item.GetUuid() == formationUnitAudioSourceItem.GetUuid());
            if (apiItemWithSameUuid == null)
                return;
            if (apiItemWithSameUuid is not RvAudioSourceItem)
            {
                Debug.LogError("Error : found item with same UUID, but is not same type.");
                return;
            }
            (apiItemWithSameUuid as RvAudioSourceItem).UpdateDefaultAudioPath(formationUnitAudioSourceItem.AudioFileLocalPath);
        }
        
        /// <summary>
        /// Propagates a unit item's new name to the episode copy that has the same UUID, along with
        /// its vignettes. If there is no copy, nothing happens.
        /// </summary>
        public override void ChangedFormationItemName(RvDEItemAPI formationItem)
        {
            var apiItemWithSameUuid = ApiWorkspace.ApiItems.Keys.ToList().FirstOrDefault(item => item.GetUuid() == formationItem.GetUuid());
            apiItemWithSameUuid?.SetNameAndUpdateVignettes(formationItem.Name);
        }
        #endregion
    }
}
