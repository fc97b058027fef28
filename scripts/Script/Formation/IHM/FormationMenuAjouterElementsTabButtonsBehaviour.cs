/*
 * Keeps the selected-tab state for the two tab groups of the add-elements panel, 3D models and API
 * elements, and mirrors it on the tab buttons. Each tab callback clears the flags of its own group
 * only, raises its own flag, hands the matching subtype to FormationMenu and then runs the shared
 * click step. That step asks FormationMenu to show or hide its element lists at once. One frame
 * later a coroutine pushes all seven flags onto the buttons' CustomButtonBoolean components, which
 * Awake fetched from the buttons. The two getters read the flags back as a subtype, with a
 * fallback when no flag in the group is set.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Script.Formation.IHM
{
    public class FormationMenuAjouterElementsTabButtonsBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Receives the selected subtype and is asked to refresh its element lists after each tab
        /// click.
        /// </summary>
        [SerializeField] FormationMenu m_formationMenu;

        //Defines the visual highlight of the selected tabs
        [SerializeField] private Button m_tab3DModelsImportedButton;
        [SerializeField] private Button m_tab3DModelsPartageButton;

        [SerializeField] private Button m_tabAPICapteursButton;
        [SerializeField] private Button m_tabAPISignauxButton;
        [SerializeField] private Button m_tabAPISonsButton;
        [SerializeField] private Button m_tabAPILumieresButton;
        [SerializeField] private Button m_tabAPICamerasButton;

        /// <summary>
        /// Cached from the matching button in Awake; each button must carry a CustomButtonBoolean,
        /// or GetComponent returns null and the delayed refresh fails when it calls SetState.
        /// </summary>
        private Script.IHM.CustomButtonBoolean m_tab3DModelsImportedButtonCustomBoolean;
        /// <summary>
        /// Within one group the callbacks leave at most one flag true, while the two groups are
        /// independent, so one 3D tab and one API tab can be selected at the same time.
        /// </summary>
        private bool m_tab3DModelsImportedState;
        private Script.IHM.CustomButtonBoolean m_tab3DModelsPartageButtonCustomBoolean;
        private bool m_tab3DModelsPartageState;

        private Script.IHM.CustomButtonBoolean m_tabAPICapteursButtonCustomBoolean;

        private Script.IHM.CustomButtonBoolean m_tabAPISignauxButtonCustomBoolean;
        private bool m_tabAPISignauxState;

        private Script.IHM.CustomButtonBoolean m_tabAPISonsButtonCustomBoolean;
        private bool m_tabAPISonsState;

        private Script.IHM.CustomButtonBoolean m_tabAPILumieresButtonCustomBoolean;
        private bool m_tabAPILumieresState;

        private Script.IHM.CustomButtonBoolean m_tabAPICamerasButtonCustomBoolean;
        private bool m_tabAPICamerasState;


        #region Generic behavior

        /// <summary>
        /// Fills each cache only when it is still empty, so the refresh coroutine has a component
        /// for all seven buttons.
        /// </summary>
        private void Awake()
        {
            if (m_tab3DModelsImportedButtonCustomBoolean == null)
                m_tab3DModelsImportedButtonCustomBoolean =
                    m_tab3DModelsImportedButton.GetComponent<Script.IHM.CustomButtonBoolean>();
            if (m_tab3DModelsPartageButtonCustomBoolean == null)
                m_tab3DModelsPartageButtonCustomBoolean =
                    m_tab3DModelsPartageButton.GetComponent<Script.IHM.CustomButtonBoolean>();

            if (m_tabAPICapteursButtonCustomBoolean == null)
                m_tabAPICapteursButtonCustomBoolean =
                    m_tabAPICapteursButton.GetComponent<Script.IHM.CustomButtonBoolean>();
            if (m_tabAPISignauxButtonCustomBoolean == null)
                m_tabAPISignauxButtonCustomBoolean =
                    m_tabAPISignauxButton.GetComponent<Script.IHM.CustomButtonBoolean>();
            if (m_tabAPISonsButtonCustomBoolean == null)
                m_tabAPISonsButtonCustomBoolean = m_tabAPISonsButton.GetComponent<Script.IHM.CustomButtonBoolean>();
            if (m_tabAPILumieresButtonCustomBoolean == null)
                m_tabAPILumieresButtonCustomBoolean =
                    m_tabAPILumieresButton.GetComponent<Script.IHM.CustomButtonBoolean>();
            if (m_tabAPICamerasButtonCustomBoolean == null)
                m_tabAPICamerasButtonCustomBoolean =
                    m_tabAPICamerasButton.GetComponent<Script.IHM.CustomButtonBoolean>();
        }

        /// <summary>
        /// The lists are updated in the same frame as the click, while the button visuals follow
        /// one frame later; StartCoroutine needs this component's GameObject to be active.
        /// </summary>
        public void DoClickOnTabsBelongingToAjouterElements()
        {
            //Do on frame after delay (else bug).
            StartCoroutine(RoutineRefreshButtonsTabsVisualsAfterOneFrame());

            m_formationMenu.HideUnhideListOfVignettesAjouterElementsBasedOnSubtype();
        }


        private System.Collections.IEnumerator RoutineRefreshButtonsTabsVisualsAfterOneFrame()
        {
            // Resumes on the next frame; all seven buttons are then set from their flags,
            // including those of the group that was not clicked.
            yield return null;
            m_tab3DModelsImportedButtonCustomBoolean.SetState(m_tab3DModelsImportedState);
            m_tab3DModelsPartageButtonCustomBoolean.SetState(m_tab3DModelsPartageState);

            m_tabAPICapteursButtonCustomBoolean.SetState(m_tabAPICapteursState);
            m_tabAPISignauxButtonCustomBoolean.SetState(m_tabAPISignauxState);
            m_tabAPISonsButtonCustomBoolean.SetState(m_tabAPISonsState);
            m_tabAPILumieresButtonCustomBoolean.SetState(m_tabAPILumieresState);
            m_tabAPICamerasButtonCustomBoolean.SetState(m_tabAPICamerasState);
        }

        private void SetTabs3DModelsFalse()
        {
            m_tab3DModelsImportedState = false;
            m_tab3DModelsPartageState = false;
        }

        private void SetTabsAPIFalse()
        {
            m_tabAPICapteursState = false;
            m_tabAPISignauxState = false;
            m_tabAPISonsState = false;
            m_tabAPILumieresState = false;
            m_tabAPICamerasState = false;
        }

        /// <summary>
        /// Returns the first raised flag in declaration order; with no 3D tab chosen yet it falls
        /// back to Modeles3D_Imported, so a fresh component reports Imported although that flag is
        /// false.
        /// </summary>
        public FormationMenu.GestionElementsSubTypes GetSubTypeBySelectedTabModeles3D()
        {
            if (m_tab3DModelsImportedState)
                return FormationMenu.GestionElementsSubTypes.Modeles3D_Imported;
            if (m_tab3DModelsPartageState)
                return FormationMenu.GestionElementsSubTypes.Modeles3D_Partage;

            return FormationMenu.GestionElementsSubTypes.Modeles3D_Imported;
        }

        /// <summary>
        /// Same first-true scan over the five API flags; the Capteurs fallback is also the initial
        /// answer, because m_tabAPICapteursState starts true.
        /// </summary>
        public FormationMenu.GestionElementsSubTypes GetSubTypeBySelectedTabAPI()
        {
            if (m_tabAPICapteursState)
                return FormationMenu.GestionElementsSubTypes.API_Capteurs;
            if (m_tabAPISignauxState)
                return FormationMenu.GestionElementsSubTypes.API_Signaux;
            if (m_tabAPISonsState)
                return FormationMenu.GestionElementsSubTypes.API_Sons;
            if (m_tabAPILumieresState)
                return FormationMenu.GestionElementsSubTypes.API_Lumieres;
            if (m_tabAPICamerasState)
                return FormationMenu.GestionElementsSubTypes.API_Cameras;

            return FormationMenu.GestionElementsSubTypes.API_Capteurs;
        }
        #endregion


        #region Bouton visuels
        /// <summary>
        /// Starts true, unlike every other flag, so Capteurs is the selected API tab until another
        /// API tab is clicked.
        /// </summary>
        private bool m_tabAPICapteursState = true;

        #endregion


        #region Bouton Callbacks
        /// <summary>
        /// Every tab callback keeps this order: clear its group, raise its own flag, pass the
        /// subtype to FormationMenu, then run the shared click step, so FormationMenu already holds
        /// the new subtype when it filters its lists.
        /// </summary>
        public void BtnTab3DModelsImported()
        {
            SetTabs3DModelsFalse();
            m_tab3DModelsImportedState = true;

            m_formationMenu.SetCurrentGestionElementsSubTypes(FormationMenu.GestionElementsSubTypes.Modeles3D_Imported);
            
            DoClickOnTabsBelongingToAjouterElements();
        }

        public void BtnTab3DModelsPartage()
        {
            SetTabs3DModelsFalse();
            m_tab3DModelsPartageState = true;

            m_formationMenu.SetCurrentGestionElementsSubTypes(FormationMenu.GestionElementsSubTypes.Modeles3D_Partage);
            
            DoClickOnTabsBelongingToAjouterElements();
        }

        public void BtnTabAPICapteurs()
        {
            SetTabsAPIFalse();
            m_tabAPICapteursState = true;

            m_formationMenu.SetCurrentGestionElementsSubTypes(FormationMenu.GestionElementsSubTypes.API_Capteurs);
            
            DoClickOnTabsBelongingToAjouterElements();
        }

        public void BtnTabAPISignaux()
        {
            SetTabsAPIFalse();
            m_tabAPISignauxState = true;

            m_formationMenu.SetCurrentGestionElementsSubTypes(FormationMenu.GestionElementsSubTypes.API_Signaux);
            
            DoClickOnTabsBelongingToAjouterElements();
        }

        public void BtnTabAPISons()
        {
            SetTabsAPIFalse();
            m_tabAPISonsState = true;

            m_formationMenu.SetCurrentGestionElementsSubTypes(FormationMenu.GestionElementsSubTypes.API_Sons);
            
            DoClickOnTabsBelongingToAjouterElements();
        }

        public void BtnTabAPILumieres()
        {
            SetTabsAPIFalse();
            m_tabAPILumieresState = true;

            m_formationMenu.SetCurrentGestionElementsSubTypes(FormationMenu.GestionElementsSubTypes.API_Lumieres);
            
            DoClickOnTabsBelongingToAjouterElements();
        }

        public void BtnTabAPICameras()
        {
            SetTabsAPIFalse();
            m_tabAPICamerasState = true;

            m_formationMenu.SetCurrentGestionElementsSubTypes(FormationMenu.GestionElementsSubTypes.API_Cameras);
            
            DoClickOnTabsBelongingToAjouterElements();
        }
        #endregion
    }
}
