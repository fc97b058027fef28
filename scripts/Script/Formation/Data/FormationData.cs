/*
 * Keeps one formation's name, texts and items, and loads and saves them through an MSZ file.
 * Loading with LoadItemsFromMsz or LoadItemsFromMszAsync sends every item in the file's group
 * through AddItemOnMszLoading, which sorts it by runtime type into the import list, the API
 * workspace, the alea list or the plain item list. Items taken from a project come in through
 * AddImportItemToFormationData instead, which copies the item and its model file into this
 * formation's resources. SaveFormation gathers import, API and alea items into a single group and
 * writes it to m_instances. Subclass checks change behaviour: units request vignettes and refill
 * audio data, and steps share alea instances with their parent unit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.AnalyzingTools;
using Script.Formation.Data.Aleas;
using Script.Formation.IHM;
using Script.General.Managers;
using Script.General.Project;
using Script.GalmeNoAPI;
using Script.ViSuAPI;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Script.Formation.Data
{
    public class FormationData
    {
        #region Fields
        /// <summary>
        /// Holds the API items, each keyed to its display context. SaveFormation, AddAPIItem and
        /// the RvDEItemAPI overload of ContainsItemByUuid all go through it, so it has to be set
        /// before any of them runs.
        /// </summary>
        protected ApiWorkspace        m_apiWorkspaceV2;
        protected string              m_name;
        private   string              m_text;
        private   string              m_secondaryText;
        /// <summary>
        /// The MSZ file that both loaders read from and SaveFormation writes to.
        /// </summary>
        public    FileInfo            m_instances;
        /// <summary>
        /// Every item loaded or copied into this formation is given this resource file. Its model
        /// folder is where AddImportItemToFormationData copies model files.
        /// </summary>
        public    VsResourcesFile     InternalResourceFile;
        private   bool                m_isVisualized;
        private   FormationMenu       m_formationMenu;
        /// <summary>
        /// Kept unique by UUID, because every addition goes through AddImportItem.
        /// </summary>
        protected List<VsImportItem>     m_importItems = new List<VsImportItem>();
        /// <summary>
        /// Kept unique only by List.Contains equality, not by UUID.
        /// </summary>
        protected List<RvDEItem> m_items = new List<RvDEItem>();
        protected List<IRvAleaItem> m_aleaItems = new List<IRvAleaItem>();
        public FormationData() { }
        #endregion
        
        public ApiWorkspace ApiWorkspace => m_apiWorkspaceV2;

        protected bool IsPlaying { get; set; }
        
        /// <summary>
        /// Saving is refused while the formation is playing; SaveFormation returns without writing.
        /// </summary>
        public bool CanBeSaved => !IsPlaying;

        #region Progress Bar

        /// <summary> The Formation is loading </summary>
        public bool IsLoading { get; set; }
        /// <summary> The Formation has loaded and ready </summary>
        public bool HasLoaded { get; set; }
        /// <summary> The loading percentage of the formation that correspond to the loading of its items into the 3d space</summary>
        public virtual float LoadingPercentage
        {
            // 101 serves as the "finished" value and lies above any real percentage. It is
            // returned when there are no import items, or when every item has Ended or Failed.
            // Only the first item is tested for Default, and that case gives 0. Otherwise the
            // result is the mean over items that are neither Ended nor Failed. Example: one item
            // Ended, two others at 40 and 80, gives (40 + 80) / 2 = 60.
            get
            {
                List<VsImportItem> importItems = m_importItems;
                if (importItems.Count == 0)
                {
                    return 101;
                }
                if (importItems[0].CurrentLiveState == VsImportItem.LiveState.Default)
                {
                    return 0;
                }
                float sum = 0;
                int count = 0;
                bool isFormationEnded = true;
                foreach (VsImportItem item in importItems)
                {
                    if (item.CurrentLiveState == VsImportItem.LiveState.Ended)
                    {
                        continue;
                    }
                    if (item.CurrentLiveState == VsImportItem.LiveState.Failed)
                    {
                        continue;
                    }
                    sum += item.GetLoadingPercentage();
                    count++;
                    isFormationEnded = false;
                }

                // Reached only when the loop skipped every item, so count is still zero. Returning
                // here prevents the division by zero below.
                if (isFormationEnded)
                {
                    return 101;
                }
                return sum / count;
            }
        }

        #endregion

        #region Variables Set/Get
        public void SetFormationMenu(FormationMenu formationMenu)
        {
            // Assigning the menu that is already set does nothing. A null argument is stored as
            // given.
            if (m_formationMenu != null && m_formationMenu == formationMenu)
            {
                return;
            }

            m_formationMenu = formationMenu;
        }
        
        public FormationMenu GetFormationMenu()
        {
            return m_formationMenu;
        }

        public bool IsSomethingLoadedOrLoading()
        {
            if (IsLoading || HasLoaded)
            {
                return true;
            }
            return false;
        }

        public void AddImportItem(VsImportItem item)
        {
            // A new item whose UUID is already present is dropped silently, so the first instance
            // with a given UUID stays.
            bool canAdd = true;
            foreach (VsImportItem itemInList in m_importItems)
            {
                if (item.GetUuid() == itemInList.GetUuid())
                {
                    canAdd = false;
                    break;
                }
            }

            if (canAdd)
            {
                m_importItems.Add(item);
                // Only units request a vignette for import items. Other formation types just store
                // the item.
                if (this is FormationUnit)
                {
                    GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.FormationElements, null, item);
                }
            }
        }

        public void SetVisualization(bool isVisualized)
        {
            m_isVisualized = isVisualized;
        }

        public bool GetVisualizationStatus()
        {
            return m_isVisualized;
        }
        
        /// <summary>
        /// There is no duplicate check here. AddItemOnMszLoading checks the UUID before calling
        /// this. Unlike AddImportItem, a vignette is requested whatever the formation type.
        /// </summary>
        public void AddAPIItem(RvDEItemAPI item)
        {
            m_apiWorkspaceV2.AddApiItem(item);
            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.FormationElements, null, item);
        }

        #endregion

        /// <summary>
        /// Save the formation if needed
        /// </summary>
        public void SaveFormation()
        {
            if (!CanBeSaved)
            {
                return;
            }

            // The group is built in a fixed order: import items, then API items, then the RvItem
            // of each alea. Entries in m_items are not written.
            List<VsImportItem> importItems = GetImportItems();
            RvDEItemGroup mdds = new RvDEItemGroup();

            foreach (var importItem in importItems)
            {
                mdds.addChild(importItem);
            }

            foreach (KeyValuePair<RvDEItemAPI, VSDisplayContext> apiItemWithDC in m_apiWorkspaceV2.ApiItems)
            {
                mdds.addChild(apiItemWithDC.Key);
            }
            
            foreach (IRvAleaItem item in m_aleaItems)
            {
                mdds.addChild(item.RvItem);
            }

            var vsExportMsz = new VSExportMSZ(mdds);
            vsExportMsz.SaveToFile(m_instances);
        }
      
        #region Formation Contents Handling
        
        protected void AddImportItems(List<VsImportItem> listItem)
        {
            // Each item goes through the UUID check in AddImportItem, so duplicates in the list,
            // or items already present, are skipped.
            foreach (VsImportItem item in listItem)
            {
                AddImportItem(item);
            }
        }

        #region Getters/Setters
        public string GetName()
        {
            return m_name;
        }

        public string GetDescription()
        {
            return m_text;
        }

        public string GetDeroule()
        {
            return m_secondaryText;
        }

        public void SetName(string text)
        {
            m_name = text;
        }

        public void SetDescription(string text)
        {
            m_text = text;
        }

        public void SetDeroule(string text)
        {
            m_secondaryText = text;
        }

        public List<VsImportItem> GetImportItems()
        {
            return m_importItems;
        }

        /// <summary>
        /// Matches on UUID, not on reference. It returns the instance this formation holds, which
        /// may be a different object from the argument, or null if there is none.
        /// </summary>
        public VsImportItem GetImportItemsByUuid(VsImportItem originalItem)
        {
            foreach (VsImportItem item in m_importItems)
            {
                if (item.GetUuid() == originalItem.GetUuid())
                {
                    return item;
                }
            }

            return null;
        }

        public void AddItems(RvDEItem item)
        {
            if (!m_items.Contains(item))
            {
                m_items.Add(item);
            }
        }

        public bool ContainsItemByUuid(VsImportItem item)
        {
            foreach (VsImportItem importItem in GetImportItems())
            {
                if (importItem.GetUuid() == item.GetUuid())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The branches are tested in order and the first type that matches wins. Every branch
        /// except the last rejects an item whose UUID this formation already holds in the matching
        /// collection.
        /// </summary>
        public void AddItemOnMszLoading(RvDEItem item)
        {
            if (item.Name == null) // No Name = Designates an object that should be ignored
            {
                return;
            }

            if (item is VsImportItem importItem)
            {
                // The data type is set before the duplicate check, so a rejected duplicate is
                // still retagged as a formation item.
                importItem.ItemDataType = VsImportItem.VSItemDataType.Formation;

                if (ContainsItemByUuid(importItem))
                {
                    // Do not allow item duplication
                    return;
                }

                // The back-reference and resource file are attached before the item is added. This
                // means the vignette request in AddImportItem already sees a fully bound item.
                importItem.SetFormationData(this);
                importItem.SetResFile(InternalResourceFile);
                AddImportItem(importItem);
            }
            else if (item is RvDEItemAPI apiItem)
            {
                apiItem.ItemDataType = VsImportItem.VSItemDataType.Formation;
                if (ContainsItemByUuid(apiItem))
                {
                    // Do not allow item duplication
                    return;
                }
      
                apiItem.SetFormationData(this);
                apiItem.SetResFile(InternalResourceFile);
                // Only units rebuild the resource file's audio dictionary, and only for audio
                // source items.
                if (this is FormationUnit)
                {
                    if (apiItem is RvAudioSourceItem audioSourceItem)
                    {
                        InternalResourceFile.FillAudioDictionaryOnReloadingItems(audioSourceItem);
                    }
                }
                AddAPIItem(apiItem);
                
            }
            else if (item is IRvAleaItem aleaItem)
            {
                // Checked against m_aleaItems. For a step, AddReloadedAleaItem may then store the
                // parent unit's instance in place of this one.
                if (ContainsItemByUuid(aleaItem))
                {
                    // Do not allow item duplication
                    return;
                }
                AddReloadedAleaItem(aleaItem);
            }
            else
            {
                AddItems(item);
            }
        }

        public bool ContainsItemByUuid(RvDEItemAPI item)
        {
            foreach (KeyValuePair<RvDEItemAPI, VSDisplayContext> itemAPI in m_apiWorkspaceV2.ApiItems)
            {
                if (itemAPI.Key.GetUuid() == item.GetUuid())
                {
                    return true;
                }
            }
            return false;
        }

        public List<RvDEItem> GetItems()
        {
            return m_items;
        }
        #endregion
        #region Add Item
        /// <summary>
        /// Builds a fresh formation item from a project or formation item. New dictionaries are
        /// created from the source ones, so their entries are copied but the SavedState lists
        /// inside them are shared. The UUID is kept. If an item with that UUID is already held,
        /// AddImportItem drops the new copy, yet the copy is still returned and, with loadModel,
        /// still loaded.
        /// </summary>
        public VsImportItem AddImportItemToFormationData(VsImportItem item, bool loadModel = true, bool copyFile = true)
        {
            VsImportItem importItem = new VsImportItem();

            importItem.AppState = item.AppState;
            importItem.SetVersion(item.GetVersion());
            importItem.SetPosition(item.GetPosition());
            importItem.SetItemStateDictionary(new Dictionary<int, VsImportItem.VsItemState>(item.GetItemStateDictionary()));
            importItem.SetSaveItemDictionary(new Dictionary<int, List<VsImportItem.SavedState>>(item.GetSaveItemDictionary()));
            
            string newItemModelPath;
            // Project models are flattened to their file name inside this formation's model
            // folder. Example: ModelPath "a/b/m.fbx" becomes "<model folder>/m.fbx", and ModelPath
            // is set to "m.fbx". Other items keep their relative path.
            if (item.ItemDataType == VsImportItem.VSItemDataType.Project)
            {
                newItemModelPath = Path.Combine(InternalResourceFile.GetModelFolderPath(), Path.GetFileName(item.ModelPath));
            }
            else
            {
                newItemModelPath = Path.Combine(InternalResourceFile.GetModelFolderPath(), item.ModelPath);
            }
            
            // An existing file with the same name is kept and not overwritten. File.Copy throws if
            // the source model is missing.
            if (copyFile && !File.Exists(newItemModelPath))
            {
                File.Copy(Path.Combine(item.GetResFile().GetModelFolderPath(), item.ModelPath), newItemModelPath);
            }

            importItem.ItemDataType = VsImportItem.VSItemDataType.Formation;
            importItem.ModelPath = item.ItemDataType == VsImportItem.VSItemDataType.Project ? Path.GetFileName(item.ModelPath) : item.ModelPath;
            importItem.Name = item.Name;
            importItem.SetResFile(InternalResourceFile);
            importItem.SetUuid(item.GetUuid()); // IMPORTANT : Keep the UUID of the imported uuid so modifications can be correctly applied to all formations using this model on Formation saving.
            importItem.FormationData = this;
            AddImportItem(importItem);
            if (item.Holder != null)
            {
                // The GameObject CANNOT have been destroyed because its contents are required in order to instantiate the model.
                item.Holder.GetComponent<Script.Interaction.UI.GroupModel3dInfo>().ChangeVisibilityMode(false,
                                                                                                        true,
                                                                                                        true,
                                                                                                        false,
                                                                                                        true,
                                                                                                        true);
            }

            // With loadModel false, the caller has to arrange model loading itself.
            if (loadModel)
            {
                GlobalManager.Instance.SessionManager.LoadModelFormation(importItem);
            }
            
            return importItem;
        }
        
        public async Task LoadItemsFromMszAsync()
        {
            VSImportMSZ importer = new VSImportMSZ(false, null, false);
            RvDEItemGroup group;

            // The importer's result is awaited before any item is routed, so items are added only
            // after the whole file has loaded.
            group = await importer.load(m_instances);

            foreach (RvDEItem item in group.GetItems())
            {
                AddItemOnMszLoading(item);
            }
        }

        public void LoadItemsFromMsz()
        {
            VSImportMSZ importer = new VSImportMSZ(false, null, false);
            RvDEItemGroup group;

            // Same routing as the async loader, but it blocks on a synchronous read of
            // m_instances.
            group = importer.LoadSynchronously(m_instances);

            foreach (RvDEItem item in group.GetItems())
            {
                AddItemOnMszLoading(item);
            }
        }

        #endregion
        #region Clearing

        /// <summary>
        /// API items in the workspace are not cleared here.
        /// </summary>
        protected virtual void ClearItems()
        {
            m_items.Clear();
            m_importItems.Clear();
            m_aleaItems.Clear();
        }
        #endregion

        /// <summary>
        /// Empty hook that UpdateAleaItem calls after each successful replacement. Subclasses
        /// persist alea data here.
        /// </summary>
        protected virtual void SaveData()
        {
        }
        #endregion
        #region Visibility
        public void RefreshVisualization(VsImportItem item)
        {
            // m_formationMenu must have been set through SetFormationMenu, since both branches
            // call it.
            if (m_isVisualized)
            {
                m_formationMenu.HighlightModel(item);
                return;
            }
            m_formationMenu.UnHighlightModel(item);
        }

        #endregion

        #region ALEA

        /// <summary>
        /// Change the state of all current Alea items based on their Order in the Chronology
        /// </summary>
        /// <param name="action">The performed Action, in which way to change the Aleas</param>
        /// <param name="aleaItemToProcess">When the action is to Play/Stop a formation, this should equals to null. When the action is to Change the status of a Single Alea,
        /// then this should stand for the item to change. </param>
        public virtual void ProcessSerializableAction(FormationSerializableAction action, IRvAleaItem aleaItemToProcess = null)
        {
        }

        /// <summary>
        /// Passed to ProcessSerializableAction. The Hazard values are sent by the alea editors for
        /// preview and reset.
        /// </summary>
        public enum FormationSerializableAction
        {
            None,
            Open,
            Close,
            Play,
            Stop,
            HazardActivation,
            HazardDeactivation,
            HazardReset
        }

        public virtual void ChangedAudioSourceExternalFile(RvAudioSourceItem audioSourceItem)
        {
        }

        public virtual void ChangedFormationItemName(RvDEItemAPI item)
        {
        }

        #region Control on Aleas Items

        /// <summary>
        /// Check if an Alea with the same Uuid exists in the current opened Formation or not.
        /// </summary>
        /// <param name="item"> The alea item </param>
        /// <returns>True if such an alea exists, False otherwise</returns>
        public bool ContainsItemByUuid(IRvAleaItem item)
        {
            foreach (IRvAleaItem aleaItem in m_aleaItems)
            {
                // Unlike UpdateAleaItem, null entries are not skipped here.
                if (aleaItem.Uuid == item.Uuid)
                {
                    return true;
                }
            }

            return false;
        }

        public void AddAleaItem(IRvAleaItem aleaItem)
        {
            // Binds the alea to this formation before storing it. No UUID check is made, unlike
            // the reload path.
            aleaItem.SetFormationDataInUse(this);
            m_aleaItems.Add(aleaItem);
        }
        
        public void AddReloadedAleaItem(IRvAleaItem aleaItem)
        {
            // A step does not keep its own incident objects: it looks up the instance with the
            // same UUID in its parent unit, so edits stay shared. If no match exists, nothing is
            // added.
            switch (this)
            {
                case FormationStep formationStep:
                    List<IRvAleaItem> aleaItemsFromStep = formationStep.ParentFormationUnit.GetAleasItems();
                    if (aleaItemsFromStep == null)
                    {
                        Debug.LogError("Error");
                        return;
                    }
                    IRvAleaItem currAleaItem            = aleaItemsFromStep.FirstOrDefault(x => x.Uuid == aleaItem.Uuid);
                    if (currAleaItem == null)
                    {
                        Debug.LogError("Error");
                        return;
                    }
                    m_aleaItems.Add(currAleaItem);
                    break;
                // Units and other formations store the given instance as is. Unlike AddAleaItem,
                // no formation is bound to it here.
                default:
                    m_aleaItems.Add(aleaItem);
                    break;
                    
            }
        }

        public void UpdateAleaItem(IRvAleaItem aleaItem)
        {
            // Null entries are skipped.
            int itemIndex = m_aleaItems.FindIndex(x => x != null && x.Uuid == aleaItem.Uuid);
            // When the UUID is not found, nothing is replaced and SaveData is not called.
            if (itemIndex < 0)
            {
                Debug.Log($"[Formation][Alea][{m_name}] Item {aleaItem.Name} with UUID : {aleaItem.Uuid} was not found, thus couldn't be modified.");
                return;
            }
            aleaItem.SetFormationDataInUse(this);
            // Replacing in place keeps the alea's position in the list, and so its order.
            m_aleaItems[itemIndex] = aleaItem;
            
            // Required because alea items are in the other hand saved on a Div File with other saved values.
            SaveData();
        }

        /// <summary>
        /// Returns the live list itself. Steps look up shared instances in their parent unit's list
        /// through this method.
        /// </summary>
        public List<IRvAleaItem> GetAleasItems()
        {
            return m_aleaItems;
        }

        #endregion

        #endregion

    }
}
