/*
 * Switches the tablet UI between its panels, showing only the chosen one, and remembers where the
 * user came from so the Back button can retrace the path. OpenPanel pushes the current panel on a
 * stack for forward moves, deactivates every panel, activates the chosen one and asks
 * FormationMenu to load that panel's data. Returns pop the stack and reopen without pushing, and
 * ForceGoToHome empties it. Play mode and the two alea editors are swapped in and out beside the
 * edition menus without touching the stack or the current panel.
 */
#region

using System.Collections.Generic;
using Script.Formation.IHM.Alea;
using UnityEngine;
using UnityEngine.Serialization;

#endregion

namespace Script.Formation.IHM
{
    public class FormationPanelsNavigator : MonoBehaviour
    {
        #region METHODS

        #region PANELS

        /// <summary>
        /// CurrentPanel : Gestion de l'était d'activation des panels
        /// </summary>
        public enum TabletPanels
        {
            /// <summary>
            /// Home is the first member, so it is also the value m_currentPanel holds before any
            /// navigation; the launched-episode panel has no member here and is handled by
            /// OpenEpisodePlayMode.
            /// </summary>
            Home,
            FormationsList,
            FormationEditionMainMenu,
            EpisodesList,
            EpisodeEditionMainMenu,
            GestionElementsGrid,
            GestionElementsList,
            AjouterElements
        }

        [SerializeField] FormationMenu m_formationMenu;

        [SerializeField] private GameObject m_panelHome;
        [SerializeField] private GameObject m_panelFormationsList;
        [SerializeField] private GameObject m_panelFormationEditionMainMenu;
        [SerializeField] private GameObject m_panelEpisodesList;
        [SerializeField] private GameObject m_panelEpisodeEditionMainMenu;
        [SerializeField] private GameObject m_panelEpisodeLaunchedMenu;
        [SerializeField] private GameObject m_panelGestionElementsGrid;
        [SerializeField] private GameObject m_panelGestionElementsList;
        [SerializeField] private GameObject m_panelAjouterElements;

        /// <summary>
        /// Starts as Home, the enum default, so the first forward move pushes Home onto the stack.
        /// </summary>
        private TabletPanels m_currentPanel;

        /// <summary>
        /// Holds the panels to return to, most recent on top; only forward calls of OpenPanel push,
        /// and ForceGoToHome clears it.
        /// </summary>
        private Stack<TabletPanels> m_stackPreviousPanels = new Stack<TabletPanels>();

        #region Open a new panel

        /// <summary>
        /// openInEditMode is read only by the formation and episode edition menus, and each loader
        /// runs after its panel is activated. Example: Home, then EpisodesList, then
        /// EpisodeEditionMainMenu leaves the stack holding EpisodesList on top of Home.
        /// </summary>
        public void OpenPanel(TabletPanels goToSubMenu, bool openInEditMode, bool isReturnToPreviousPanel)
        {
            if (!isReturnToPreviousPanel)
            {
                m_stackPreviousPanels.Push(m_currentPanel);
            }

            m_currentPanel = goToSubMenu;

            // Every panel, the launched-episode menu included, is switched off first, so any
            // navigation also leaves play mode.
            m_panelHome.SetActive(false);
            m_panelFormationsList.SetActive(false);
            m_panelFormationEditionMainMenu.SetActive(false);
            m_panelEpisodesList.SetActive(false);
            m_panelEpisodeEditionMainMenu.SetActive(false);
            m_panelGestionElementsGrid.SetActive(false);
            m_panelGestionElementsList.SetActive(false);
            m_panelAjouterElements.SetActive(false);
            m_panelEpisodeLaunchedMenu.SetActive(false);

            switch (goToSubMenu)
            {
                case TabletPanels.Home:
                    m_panelHome.SetActive(true);
                    break;
                case TabletPanels.FormationsList:
                    m_panelFormationsList.SetActive(true);
                    break;
                case TabletPanels.FormationEditionMainMenu:
                    m_panelFormationEditionMainMenu.SetActive(true);
                    m_formationMenu.LoadFormationData(openInEditMode);
                    break;
                case TabletPanels.EpisodesList:
                    m_panelEpisodesList.SetActive(true);
                    m_formationMenu.LoadEpisodesList();
                    break;
                case TabletPanels.EpisodeEditionMainMenu:
                    m_panelEpisodeEditionMainMenu.SetActive(true);
                    m_formationMenu.LoadEpisodeData(openInEditMode);
                    break;
                case TabletPanels.GestionElementsGrid:
                    m_panelGestionElementsGrid.SetActive(true);
                    m_formationMenu.LoadGestionElementsGrid();
                    break;
                case TabletPanels.GestionElementsList:
                    m_panelGestionElementsList.SetActive(true);
                    m_formationMenu.LoadGestionElementsList();
                    break;
                case TabletPanels.AjouterElements:
                    m_panelAjouterElements.SetActive(true);
                    m_formationMenu.LoadAjouterElements();
                    break;
                default: break;
            }
        }

        #endregion

        #region Return

        /// <summary>
        /// Pop throws InvalidOperationException on an empty stack, so Back needs at least one
        /// forward move since start or the last ForceGoToHome; the reopened panel's loader runs
        /// again, in non-edit mode.
        /// </summary>
        private void ReturnToPreviousPanel()
        {
            OpenPanel(m_stackPreviousPanels.Pop(), false, isReturnToPreviousPanel: true);
        }

        /// <summary>
        /// Force go to home panel.
        /// Used after validating modifications, unloadings etc. to never return on a panel in a bad state. 
        /// </summary>
        public void ForceGoToHome()
        {
            // Passing true for the return flag keeps the current panel off the stack before it is
            // cleared, so afterwards Back has nothing to pop.
            OpenPanel(TabletPanels.Home, false, true);
            m_stackPreviousPanels.Clear();
        }

        #endregion


        #endregion

        #region COMMUN

        public void BtnReturnToPreviousPanel()
        {
            ReturnToPreviousPanel();
        }

        #endregion

        #region HOME

        public void BtnGoToPriseMain()
        {
        }

        public void BtnGoToGestionListOfFormations()
        {
            OpenPanel(TabletPanels.FormationsList, false, false);
        }

        public void BtnGoToEpisodesList()
        {
            OpenPanel(TabletPanels.EpisodesList, false, false);
        }

        public void BtnGoToGestionElementsGrid()
        {
            OpenPanel(TabletPanels.GestionElementsGrid, false, false);
        }

        /// <summary>
        /// The int from the button is cast straight to FormationMenu.GestionElements with no range
        /// check; it is set before OpenPanel so the list loader already sees the new type.
        /// </summary>
        public void BtnGoToGestionElementsListClickedElementIsType(int indexTypeOfElement)
        {
            m_formationMenu.SetCurrentTypeGestionElement((FormationMenu.GestionElements) indexTypeOfElement);
            OpenPanel(TabletPanels.GestionElementsList, false, false);
        }

        public void BtnGoToAjouterElements()
        {
            OpenPanel(TabletPanels.AjouterElements, false, false);
        }

        #endregion

        #region FORMATIONS LIST

        public void BtnCreateNewFormation()
        {
            m_formationMenu.CreateNewFormation();
        }

        #endregion

        #region Episodes MENU

        public void BtnCreateNewEpisode()
        {
            m_formationMenu.CreateNewEpisode();
        }

        /// <summary>
        /// Swaps the edition menu for the launched menu without changing m_currentPanel or the
        /// stack, so a later Back leaves play mode and goes to the panel before the edition menu.
        /// </summary>
        public void OpenEpisodePlayMode()
        {
            m_panelEpisodeLaunchedMenu.SetActive(true);
            m_panelEpisodeEditionMainMenu.SetActive(false);
        }

        public void CloseEpisodePlayMode()
        {
            m_panelEpisodeEditionMainMenu.SetActive(true);
            m_panelEpisodeLaunchedMenu.SetActive(false);
        }

        #endregion


        #region Aleas

        /// <summary>
        /// FormerlySerializedAs keeps references that scenes saved under the listed field names.
        /// </summary>
        [FormerlySerializedAs("m_panelFormationAleasManagementMainGo")]
        [SerializeField] private AleaEditorBehaviour m_formationAleaEditorBehaviour;
        [FormerlySerializedAs("m_panelEpisodeAleasManagementMainGo")]
        [SerializeField] private AleaEditorBehaviour m_episodeAleaEditorBehaviour;

        /// <summary>
        /// The editor is activated before Initialize receives FormationMenu; closing only swaps the
        /// two objects back.
        /// </summary>
        public void OpenFormationAleasManagement()
        {
            m_formationAleaEditorBehaviour.gameObject.SetActive(true);
            m_panelFormationEditionMainMenu.SetActive(false);
            m_formationAleaEditorBehaviour.Initialize(m_formationMenu);
        }

        public void CloseFormationAleasManagement()
        {
            m_formationAleaEditorBehaviour.gameObject.SetActive(false);
            m_panelFormationEditionMainMenu.SetActive(true);
        }

        public void OpenEpisodeAleasManagement()
        {
            m_episodeAleaEditorBehaviour.gameObject.SetActive(true);
            m_panelEpisodeEditionMainMenu.SetActive(false);
            m_episodeAleaEditorBehaviour.Initialize(m_formationMenu);
        }

        public void CloseEpisodeAleasManagement()
        {
            m_episodeAleaEditorBehaviour.gameObject.SetActive(false);
            m_panelEpisodeEditionMainMenu.SetActive(true);
        }

        #endregion

        #endregion
    }
}
