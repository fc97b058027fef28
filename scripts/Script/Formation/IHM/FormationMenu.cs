using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.AbstractClasses;
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.GalmeNoAPI;
using Script.General.Managers;
using Script.Interfaces;
using Script.ViSuAPI;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using UnityEngine;

namespace Script.Formation.IHM
{
    /// <summary>
    /// The tablet's formation menu: it opens a formation and its episodes, edits or plays them, and
    /// adds and removes their elements. Every tablet holding one is known, so the tablet that opened
    /// the current formation can be told apart and all of them reset together.
    /// </summary>
    public class FormationMenu : MenuVignettable
    {
        public enum FormationMode
        {
            Edit,
            Play
        }

        /// <summary>
        /// The element types of the management grid, in the order of its buttons.
        /// </summary>
        public enum GestionElements
        {
            Modeles3D,
            API,
            VRLearning,
            Segmentation,
            Document,
            Annotations
        }

        public enum GestionElementsSubTypes
        {
            Modeles3D_Imported,
            Modeles3D_Partage,
            API_Capteurs,
            API_Signaux,
            API_Sons,
            API_Lumieres,
            API_Cameras
        }

        public static event Action OnFormationModeChanged;

        /// <summary>
        /// The tablet that opened the current formation; null when it was opened by another user.
        /// </summary>
        public static FormationMenu TabletThatOpenedTheCurrentFormation { get; private set; }

        private static readonly List<FormationMenu> s_tablets = new List<FormationMenu>();

        /// <summary>
        /// The formation's item each element tile was listed for, whichever episode's copy its switch
        /// pointed it at since (FormationElementVignette.RefreshTarget).
        /// </summary>
        private static readonly Dictionary<FormationElementVignette, IItemVignettable> s_elementTilesItems = new Dictionary<FormationElementVignette, IItemVignettable>();

        [SerializeField] private FormationPanelsNavigator m_panelsNavigator;
        [SerializeField] private bool m_isTabletPilotage;
        [SerializeField] private Transform m_formationsListContent;
        [SerializeField] private Transform m_episodesListContent;
        [SerializeField] private Transform m_gestionElementsListContent;
        [SerializeField] private GameObject m_gestionElementList;
        [SerializeField] private APILightPanelBehaviour m_lightPanel;
        [SerializeField] private APICameraPanelBehaviour m_cameraPanel;
        [SerializeField] private SoundEditionMenu m_soundPanel;

        private FormationUnit m_currentFormation;
        private FormationStep m_currentEpisode;
        private FormationMode m_formationMode = FormationMode.Edit;
        private GestionElements m_currentTypeGestionElement;
        private GestionElementsSubTypes m_currentGestionElementsSubType;

        /// <summary>
        /// The episode being edited or played, else the formation.
        /// </summary>
        public FormationData CurrentFormationData => m_currentEpisode != null ? m_currentEpisode : m_currentFormation;

        private void Awake()
        {
            s_tablets.Add(this);
            VignetteGestionManager.OnChangeToListFormation += LoadFormationsList;
            LoadFormationsList();
        }

        private void OnDestroy()
        {
            s_tablets.Remove(this);
            VignetteGestionManager.OnChangeToListFormation -= LoadFormationsList;
        }

        public FormationMode GetFormationMode() => m_formationMode;

        public bool GetIsTabletPilotage() => m_isTabletPilotage;

        public FormationUnit GetCurrentFormation() => m_currentFormation;

        public FormationStep GetCurrentEpisode() => m_currentEpisode;

        public GameObject GetGestionElementList() => m_gestionElementList;

        private void SetFormationMode(FormationMode mode)
        {
            m_formationMode = mode;
            OnFormationModeChanged?.Invoke();
        }

        #region Formations and episodes

        /// <summary>
        /// A new formation is numbered as episodes are, with the first number whose folder is free.
        /// </summary>
        public void CreateNewFormation()
        {
            GlobalManager.Instance.FormationManager.CreateFormation(FirstFreeName(GlobalManager.Instance.SessionManager.GetFolderPath("Formations")));
            GlobalManager.Instance.VignetteGestionManager?.RefreshListFormation();
        }

        /// <summary> The default name with the first number whose folder is free in the given folder. </summary>
        private static string FirstFreeName(string folder)
        {
            int number = 1;
            while (Directory.Exists(Path.Combine(folder, FormationManager.FORMATION_DEFAULT_NAME + " " + number))) number++;
            return FormationManager.FORMATION_DEFAULT_NAME + " " + number;
        }

        /// <summary>
        /// A formation already open elsewhere is closed first, on every tablet.
        /// </summary>
        public void OpenFormation(FormationUnit formation)
        {
            if (FormationUnit.ActiveFormation != null && FormationUnit.ActiveFormation != formation)
            {
                StaticResetAllTablets();
            }

            m_currentFormation = formation;
            m_currentEpisode = null;
            formation.SetFormationMenu(this);
            formation.SetCurrentEpisode(null, false);
            TabletThatOpenedTheCurrentFormation = this;
            formation.ProcessSerializableAction(FormationData.FormationSerializableAction.Open);
            m_panelsNavigator?.OpenPanel(FormationPanelsNavigator.TabletPanels.FormationEditionMainMenu, true, false);
        }

        public void CreateNewEpisode()
        {
            if (m_currentFormation == null) return;
            m_currentFormation.CreateFormationStep(FirstFreeName(m_currentFormation.DirPath.FullName));
            LoadEpisodesList();
        }

        /// <summary>
        /// The formation loads the episode in place of its own elements, another episode open before quit first.
        /// </summary>
        public void OpenEpisode(FormationStep episode)
        {
            m_currentEpisode = episode;
            episode.SetFormationMenu(this);
            if (m_currentFormation.GetCurrentStep() != episode)
            {
                m_currentFormation.SetCurrentEpisode(null, true);
            }
            m_currentFormation.SetCurrentEpisode(episode, false);
            m_currentFormation.ProcessSerializableAction(FormationData.FormationSerializableAction.Open);
            m_panelsNavigator?.OpenPanel(FormationPanelsNavigator.TabletPanels.EpisodeEditionMainMenu, true, false);
        }

        /// <summary>
        /// Deleting the open formation closes it first.
        /// </summary>
        public void CheckIfUnloadCurrentFormation(FormationUnit formation)
        {
            if (formation != null && formation == m_currentFormation)
            {
                ResetAllTablets();
            }
        }

        public void ResetAllTablets() => StaticResetAllTablets();

        /// <summary>
        /// Closes the open formation once, and brings every tablet back to its home panel.
        /// </summary>
        public static void StaticResetAllTablets()
        {
            FormationUnit.ActiveFormation?.ProcessSerializableAction(FormationData.FormationSerializableAction.Close);
            TabletThatOpenedTheCurrentFormation = null;
            foreach (var tablet in s_tablets.ToList())
            {
                tablet.m_currentFormation = null;
                tablet.m_currentEpisode = null;
                tablet.SetFormationMode(FormationMode.Edit);
                tablet.m_panelsNavigator?.ForceGoToHome();
            }
        }

        public void OnButton3PointsForVignettes(FormationVignette vignette)
        {
            DeleteTarget(vignette, "SupprimerItem");
        }

        #endregion

        #region Panels

        /// <summary>
        /// Back from an episode, the episode is quit and the formation shows its own elements again.
        /// </summary>
        public void LoadFormationData(bool openInEditMode)
        {
            m_currentEpisode = null;
            if (m_currentFormation?.GetCurrentStep() != null)
            {
                m_currentFormation.SetCurrentEpisode(null, true);
                m_currentFormation.ProcessSerializableAction(FormationData.FormationSerializableAction.Open);
            }
            SetFormationMode(openInEditMode ? FormationMode.Edit : FormationMode.Play);
        }

        /// <summary>
        /// The formations' tiles that the vignette manager makes are this menu's, in its list.
        /// </summary>
        private void LoadFormationsList()
        {
            var vignettes = GlobalManager.Instance.VignetteGestionManager?.GetListFormationVignettes();
            vignettes?.ForEach(vignette => vignette.Menu = this);
            ShowVignettes(vignettes, m_formationsListContent);
        }

        public void LoadEpisodesList()
        {
            if (m_currentFormation == null) return;
            var vignettes = GlobalManager.Instance.VignetteGestionManager?.GetListEpisodeVignettesByFormation(m_currentFormation);
            vignettes?.ForEach(vignette => vignette.Menu = this);
            ShowVignettes(vignettes, m_episodesListContent);
        }

        public void LoadEpisodeData(bool openInEditMode)
        {
            SetFormationMode(openInEditMode ? FormationMode.Edit : FormationMode.Play);
        }

        public void LoadGestionElementsGrid()
        {
            m_gestionElementList?.SetActive(false);
        }

        /// <summary>
        /// Shows the formation's elements of the chosen type (models or API objects); in an episode
        /// each one tells by its toggle whether the episode holds it, and acts on the episode's copy
        /// if so, else on the formation's item; only the formation's list offers their delete.
        /// </summary>
        public void LoadGestionElementsList()
        {
            if (m_currentFormation == null) return;
            m_gestionElementList?.SetActive(true);
            // The vignette manager finds a formation's tiles by the formation's items themselves; a tile pointed at an
            // episode's copy (RefreshTarget) first takes its one-shot handler off it, which would else run on the formation's item at the copy's next display.
            foreach (var listed in s_elementTilesItems)
            {
                if (listed.Key.TargetObject is RvDEItemAPI copy) copy.OnEndFullyCreating -= listed.Key.OnEndFullyAPICreated;
                listed.Key.TargetObject = listed.Value;
            }
            var vignettes = GlobalManager.Instance.VignetteGestionManager?.GetListFormationElementVignettes(m_currentFormation);
            if (vignettes == null) return;
            vignettes = vignettes.Where(vignette => m_currentTypeGestionElement == GestionElements.Modeles3D
                ? vignette.TargetObject is VsImportItem
                : m_currentTypeGestionElement == GestionElements.API && vignette.TargetObject is RvDEItemAPI).ToList();
            vignettes.ForEach(vignette => vignette.Menu = this);
            ShowVignettes(vignettes, m_gestionElementsListContent);
            foreach (var vignette in vignettes)
            {
                s_elementTilesItems[vignette] = vignette.TargetObject;
                vignette.ShowToggleForEpisodes(m_currentEpisode != null);
                vignette.SetShowDeleteButton(m_currentEpisode == null);
                if (m_currentEpisode != null)
                {
                    vignette.SetIsElementInCurrentEpisode(GetItemIn(m_currentEpisode, vignette.TargetObject) != null);
                    vignette.RefreshTarget();
                }
            }
        }

        public void LoadAjouterElements()
        {
            HideUnhideListOfVignettesAjouterElementsBasedOnSubtype();
        }

        public void SetCurrentTypeGestionElement(GestionElements type)
        {
            m_currentTypeGestionElement = type;
        }

        public void SetCurrentGestionElementsSubTypes(GestionElementsSubTypes subType)
        {
            m_currentGestionElementsSubType = subType;
        }

        /// <summary>
        /// Of the elements offered for adding, shows those of the chosen tab only.
        /// </summary>
        public void HideUnhideListOfVignettesAjouterElementsBasedOnSubtype()
        {
            foreach (var vignette in GetComponentsInChildren<FormationAjouterElementVignette>(true))
            {
                vignette.gameObject.SetActive(IsOfSubType(vignette.TargetObject, m_currentGestionElementsSubType));
            }
        }

        private static bool IsOfSubType(IItemVignettable item, GestionElementsSubTypes subType)
        {
            switch (subType)
            {
                case GestionElementsSubTypes.Modeles3D_Imported:
                    return item is VsImportItem imported && imported.ItemDataType == VsImportItem.VSItemDataType.User;
                case GestionElementsSubTypes.Modeles3D_Partage:
                    return item is VsImportItem shared && shared.ItemDataType != VsImportItem.VSItemDataType.User;
                case GestionElementsSubTypes.API_Capteurs:
                    return item is RvDESensorItem;
                case GestionElementsSubTypes.API_Signaux:
                    return item is RvDESignalItem;
                case GestionElementsSubTypes.API_Sons:
                    return item is RvAudioSourceItem;
                case GestionElementsSubTypes.API_Lumieres:
                    return item is RvDELightItem;
                case GestionElementsSubTypes.API_Cameras:
                    return item is RvDECameraItem;
                default:
                    return false;
            }
        }

        private static void ShowVignettes<T>(IEnumerable<T> vignettes, Transform content) where T : Component
        {
            if (vignettes == null || !content) return;
            // The tiles shown before (another formation's, another type's) leave the list.
            foreach (var shown in content.GetComponentsInChildren<T>()) shown.gameObject.SetActive(false);
            foreach (var vignette in vignettes)
            {
                vignette.transform.SetParent(content, false);
                vignette.gameObject.SetActive(true);
            }
        }

        public void ShowPanelForItem(APILight light) => ShowPanel(m_lightPanel, light);

        public void ShowPanelForItem(APICamera camera) => ShowPanel(m_cameraPanel, camera);

        public void ShowPanelForItem(AudioSourceObjectBehaviour audio) => ShowPanel(m_soundPanel, audio);

        /// <summary>
        /// The edition panel takes the place of the element list until it is saved or cancelled.
        /// </summary>
        private void ShowPanel<T>(IPanelBehaviour<T> panel, T item)
        {
            m_gestionElementList?.SetActive(false);
            panel.CurrentItem = item;
            panel.SetFormationMenu(this);
            panel.SetActiveCancelButton();
            panel.gameObject.SetActive(true);
        }

        #endregion

        #region Elements

        /// <summary>
        /// The copy of an item that the open episode, or else the formation, holds.
        /// </summary>
        public IItemVignettable GetItemInCurrentlyLoadedData(IItemVignettable item)
        {
            return CurrentFormationData == null ? null : GetItemIn(CurrentFormationData, item);
        }

        private static IItemVignettable GetItemIn(FormationData data, IItemVignettable item)
        {
            switch (item)
            {
                case VsImportItem importItem:
                    return data.GetImportItemsByUuid(importItem);
                case RvDEItemAPI apiItem:
                    return data.ApiWorkspace.ApiItems.Keys.FirstOrDefault(held => held.GetUuid() == apiItem.GetUuid());
                case IRvAleaItem aleaItem:
                    return data.GetAleasItems().FirstOrDefault(held => held.Uuid == aleaItem.Uuid);
                default:
                    return null;
            }
        }

        public void AddElementsToFormation(List<RvDEItem> items, bool loadModel)
        {
            if (m_currentFormation == null) return;
            foreach (var item in items)
            {
                switch (item)
                {
                    case VsImportItem importItem:
                        m_currentFormation.AddImportItemToFormationData(importItem, loadModel);
                        break;
                    case RvDEItemAPI apiItem:
                        m_currentFormation.AddApiItemToFormation(apiItem, loadModel);
                        break;
                    case IRvAleaItem aleaItem:
                        m_currentFormation.AddAleaItem(aleaItem);
                        break;
                    default:
                        m_currentFormation.AddItems(item);
                        break;
                }
            }
            m_currentFormation.SaveFormation();
        }

        /// <summary>
        /// The elements offered for adding that were ticked go into the formation, and are unticked.
        /// </summary>
        public void AddSelectedElementsToFormation()
        {
            var selected = GetComponentsInChildren<FormationAjouterElementVignette>(true).Where(vignette => vignette.IsSelectedForAjouter).ToList();
            AddElementsToFormation(selected.Select(vignette => vignette.TargetObject).OfType<RvDEItem>().ToList(), true);
            selected.ForEach(vignette => vignette.BtnCheckSign());
        }

        public void AddElementToEpisodeByToggle(IItemVignettable item)
        {
            if (m_currentEpisode == null) return;
            switch (item)
            {
                case RvDEItemAPI apiItem:
                    m_currentEpisode.AddAPIItemToEpisode(apiItem);
                    break;
                case IRvAleaItem aleaItem:
                    m_currentEpisode.AddToEpisode(aleaItem.RvItem);
                    break;
                case RvDEItem rvItem:
                    m_currentEpisode.AddToEpisode(rvItem);
                    break;
            }
        }

        public void RemoveElementFromEpisodeByToggle(IItemVignettable item)
        {
            if (m_currentEpisode == null) return;
            var held = GetItemIn(m_currentEpisode, item);
            var rvItem = held as RvDEItem ?? (held as IRvAleaItem)?.RvItem;
            if (rvItem != null)
            {
                m_currentEpisode.RemoveFromEpisode(rvItem);
            }
        }

        public void RemoveElementFromFormation(IItemVignettable item)
        {
            if (m_currentFormation == null) return;
            var rvItem = item as RvDEItem ?? (item as IRvAleaItem)?.RvItem;
            if (rvItem != null)
            {
                m_currentFormation.RemoveItemFromFormation(rvItem);
            }
        }

        public void ChangeAleaFromFormation(IRvAleaItem aleaItem)
        {
            m_currentFormation?.UpdateAleaItem(aleaItem);
        }

        public void HighlightModel(VsImportItem item)
        {
            if (item.Holder)
            {
                GlobalManager.Instance.UserManager.HighlightModelTemporarily(item.Holder);
            }
        }

        /// <summary>
        /// The highlight is temporary: it is gone by itself.
        /// </summary>
        public void UnHighlightModel(VsImportItem item)
        {
        }

        #endregion
    }
}
