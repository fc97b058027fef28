/*
 * Drives the hazard editor screen, which alternates between a list panel and a create-or-edit
 * panel. Initialize takes the current FormationData from the FormationMenu: a FormationUnit shows
 * only its own name, and a FormationStep shows its parent unit's name plus its own. The list shows
 * the unit's hazards, or the parent unit's hazards when a step is open, filtered by five type
 * toggles. Each vignette calls back here to edit, delete, teleport or toggle episode membership.
 * Changes go through the FormationMenu, and the list is rebuilt whenever the list panel reopens.
 */
using System;
using System.Collections.Generic;
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.Formation.IHM.Carrousel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VS.Util;

namespace Script.Formation.IHM.Alea
{
    public class AleaEditorBehaviour : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_formationName;
        [SerializeField] private TextMeshProUGUI m_episodeName;
        [SerializeField] private GameObject m_createOrEditMainPanel;

        [SerializeField] private GameObject m_displayListMainPanel;

        [SerializeField] private ScrollRect m_scrollView;
        [SerializeField] private GameObject m_aleaVignettePrefab;

        [SerializeField]
        private Toggle m_showCamAleaToggle;

        [SerializeField]
        private Toggle m_showLightAleaToggle;

        [SerializeField]
        private Toggle m_showSoundAleaToggle;

        [SerializeField]
        private Toggle m_showFireAleaToggle;

        [SerializeField]
        private Toggle m_showSignalAleaToggle;


        [SerializeField] private CreateOrEditAleaMainBehaviour m_createOrEditAleaMainBehaviour;

        [SerializeField] private ConfirmationWindowBehaviour m_confirmationWindow;


        //private variables

        private List<AleaVignetteBehaviour> m_aleaVignetteList = new List<AleaVignetteBehaviour>();
        /// <summary>
        /// Holds either a FormationUnit or a FormationStep; most branches below switch on this
        /// type.
        /// </summary>
        private FormationData m_formationData;

        private FormationMenu m_formationMenu;


        public FormationData FormationDataInUse => m_formationData;

        /// <summary>
        /// Call this before the other public methods, because most of them read m_formationData or
        /// m_formationMenu. Data of any other type leaves both labels as they were.
        /// </summary>
        public void Initialize(FormationMenu formationMenu)
        {
            m_formationMenu = formationMenu;
            m_formationData = formationMenu.CurrentFormationData;

            switch (m_formationData)
            {
                case FormationUnit formationData:
                    m_formationName.SetText(formationData.GetName());
                    m_episodeName.gameObject.SetActive(false);
                    break;
                case FormationStep episodeData:
                    m_formationName.SetText(episodeData.ParentFormationUnit.GetName());

                    m_episodeName.SetText(episodeData.GetName());
                    m_episodeName.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }


            // Initialization always ends on the list panel, which also builds the vignettes.
            OpenDisplayListMainPanel();
        }

        /// <summary>
        /// A null item tells the create-or-edit panel to start a new hazard. The flag tells it
        /// whether a step is open.
        /// </summary>
        public void OpenCreateOrEditMainPanel()
        {
            m_createOrEditAleaMainBehaviour.OpenCreateOrEditAlea(null, m_formationData is FormationStep);

            m_createOrEditMainPanel.SetActive(true);
            m_displayListMainPanel.SetActive(false);
        }

        public void OpenCreateOrEditMainPanel(IRvAleaItem aleaItem)
        {
            m_createOrEditAleaMainBehaviour.OpenCreateOrEditAlea(aleaItem, m_formationData is FormationStep);

            m_createOrEditMainPanel.SetActive(true);
            m_displayListMainPanel.SetActive(false);
        }

        public void OpenDisplayListMainPanel()
        {
            m_displayListMainPanel.SetActive(true);
            m_createOrEditMainPanel.SetActive(false);

            FillScrollView();
        }

        /// <summary>
        /// Every vignette is rebuilt from scratch, so each toggle change or edit is reflected by a
        /// full pass.
        /// </summary>
        private void FillScrollView()
        {
            // The toggle states are read once, so the whole pass uses one filter.
            var showCamAledisplay = m_showCamAleaToggle.isOn;
            var showLightAledisplay = m_showLightAleaToggle.isOn;
            var showSoundAledisplay = m_showSoundAleaToggle.isOn;
            var showFireAledisplay = m_showFireAleaToggle.isOn;
            var showSignalAledisplay = m_showSignalAleaToggle.isOn;
            foreach (var aleaVignette in m_aleaVignetteList)
            {
                if (aleaVignette != null)
                {
                    // Unity defers Destroy to the end of the frame, so these objects still count
                    // as children of the content in the check below.
                    Destroy(aleaVignette.gameObject);
                }
            }

            // The child count exceeds the list size when the content holds children this editor
            // did not track. For example, 3 tracked vignettes and 4 children log the error.
            if (m_scrollView.content.childCount > m_aleaVignetteList.Count)
            {
                Debug.LogError("[Formation][AleaEditor] Scroll view should not have more children than the number of vignettes.");
            }

            m_aleaVignetteList.Clear();
            // With a step open, the candidates are all hazards of its parent unit, so the step's
            // vignettes can switch each one in or out of the episode.
            var allAleaList = m_formationData is FormationStep episode
                ? episode.ParentFormationUnit.GetAleasItems()
                : m_formationData.GetAleasItems();

            foreach (var rvAleaItem in allAleaList)
            {
                // Items whose type toggle is off are skipped. A type outside the five known
                // classes throws and stops the rebuild, leaving the vignettes created so far in
                // place.
                switch (rvAleaItem)
                {
                    case RvAleaCameraItem:
                        if (!showCamAledisplay)
                            continue;
                        break;
                    case RvAleaFireItem:
                        if (!showFireAledisplay)
                            continue;
                        break;
                    case RvAleaLightItem:
                        if (!showLightAledisplay)
                            continue;
                        break;

                    case RvAleaSignalItem:
                        if (!showSignalAledisplay)
                            continue;
                        break;
                    case RvAleaSoundItem:
                        if (!showSoundAledisplay)
                            continue;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(rvAleaItem));
                }

                var go = Instantiate(m_aleaVignettePrefab);
                // Passing false keeps the prefab's local layout instead of preserving its world
                // position under the scroll content.
                go.transform.SetParent(m_scrollView.content, false);
                var aleaVignetteBehaviour = go.GetComponent<AleaVignetteBehaviour>();
                aleaVignetteBehaviour.Initialize(rvAleaItem, this, m_scrollView,
                    m_formationData is FormationStep);
                m_aleaVignetteList.Add(aleaVignetteBehaviour);
            }
        }

        /// <summary>
        /// A null item skips all data changes, and the list panel is reopened in every case.
        /// </summary>
        public void UpdateCreatedOrEditedAlea(IRvAleaItem updatedAleaItem, bool wasAnUpdate)
        {
            if (updatedAleaItem != null)
            {
                switch (m_formationData)
                {
                    // In a step, only creation is handled. The new item's RvItem is first added to
                    // the formation, and then the item is added to the episode as if its toggle
                    // had been switched on.
                    case FormationStep _:
                    {
                        if (wasAnUpdate)
                        {
                            Debug.LogError("Should not be happening. Can't modify alea from episode");
                        }
                        else
                        {
                            m_formationMenu.AddElementsToFormation(new List<_3DModelDisplay.RvDEItem>() {updatedAleaItem.RvItem}, false);

                            m_formationMenu.AddElementToEpisodeByToggle(updatedAleaItem);
                        }

                        break;
                    }
                    // In a unit, an update replaces the existing hazard through the menu, and a
                    // creation adds its RvItem to the formation.
                    case FormationUnit:
                    {
                        if (wasAnUpdate)
                        {
                            m_formationMenu.ChangeAleaFromFormation(updatedAleaItem);
                        }
                        else
                        {
                            m_formationMenu.AddElementsToFormation(new List<_3DModelDisplay.RvDEItem>() {updatedAleaItem.RvItem}, false);
                        }

                        break;
                    }

                    // Any other data type throws before the list is reopened.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(m_formationData));
                }
            }

            OpenDisplayListMainPanel();
        }

        /// <summary>
        /// The confirm callback captures this item, so the dialog removes the hazard whose delete
        /// button was pressed.
        /// </summary>
        public void AskToRemoveAleaFromCurrentData(IRvAleaItem updatedAleaItem)
        {
            m_confirmationWindow.gameObject.SetActive(true);
            m_confirmationWindow.SetDialogBox(
                LocalizationUtil.GetLocalizedString("Tablette", "Voulez-vous vraiment supprimer l'objet ?"),
                () => ConfirmRemoving(updatedAleaItem), CancelRemoving);
        }

        private void CancelRemoving()
        {
            m_confirmationWindow.gameObject.SetActive(false);
        }

        /// <summary>
        /// After removal from the formation, only the vignette with the matching Uuid is destroyed;
        /// if none matches, the list is left untouched. The confirmation window is hidden in both
        /// cases.
        /// </summary>
        private void ConfirmRemoving(IRvAleaItem updatedAleaItem)
        {
            m_formationMenu.RemoveElementFromFormation(updatedAleaItem);
            var aleaVignetteBehaviour = m_aleaVignetteList.Find(x => x.AleaItem.Uuid == updatedAleaItem.Uuid);
            if (aleaVignetteBehaviour)
            {
                m_aleaVignetteList.Remove(aleaVignetteBehaviour);
                Destroy(aleaVignetteBehaviour.gameObject);
            }

            m_confirmationWindow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Membership changes go straight to the menu and the list is not rebuilt, so the
        /// vignette's toggle stays as the user set it.
        /// </summary>
        public void ToggleAleaInEpisode(IRvAleaItem updatedAleaItem, bool isAddedToEpisode)
        {
            if (isAddedToEpisode)
            {
                m_formationMenu.AddElementToEpisodeByToggle(updatedAleaItem);
            }
            else
            {
                m_formationMenu.RemoveElementFromEpisodeByToggle(updatedAleaItem);
            }
        }

        /// <summary>
        /// Only fire hazards can teleport, and any other type throws NotImplementedException.
        /// Vignettes enable their teleport button only for fire items.
        /// </summary>
        public void TeleportToAlea(IRvAleaItem updatedAleaItem)
        {
            switch (updatedAleaItem)
            {
                case RvAleaFireItem rvAleaFireItem:
                    rvAleaFireItem.TeleportToStart();
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Checks the current data by Uuid, so with a step open this tells whether a unit hazard
        /// belongs to that step.
        /// </summary>
        public bool IsAleaInEpisode(IRvAleaItem updatedAleaItem)
        {
            return m_formationData.ContainsItemByUuid(updatedAleaItem);
        }

        /// <summary>
        /// Rebuilds the list with the current states of the five filter toggles.
        /// </summary>
        public void OnSwitchToggleShowAlea()
        {
            FillScrollView();
        }
    }
}
