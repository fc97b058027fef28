/*
 * Shows a panel holding pop-up buttons while the app is in photo mode. Enabling the component
 * subscribes to the app-state photo-mode events and disabling it unsubscribes, so the handlers run
 * only while the object is enabled. Entering photo mode opens the panel, hides every registered
 * button and shows the exit button. Exiting photo mode hides the buttons and the panel. Clicking
 * the exit button requests point-cloud mode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script
{
    public class DesktopOverlayPopUpButtonsHolderHandler : MonoBehaviour
    {

        [SerializeField]
        private GameObject m_panelHolder;

        /// <summary>
        /// Holds the buttons that UnshowAllButtons hides; Start adds only the exit-photo-mode
        /// button.
        /// </summary>
        private List<GameObject> m_listButtons = new List<GameObject>();
        /// <summary>
        /// Lets ShowButton show at most one button until UnshowAllButtons resets this flag.
        /// </summary>
        private bool m_alreadyShowingAButton = false;
        private GameObject m_currentShownButton;

        [SerializeField]
        private GameObject m_btnExitPhotoMode;



        private void OnEnable()
        {
            General.AppState.OnEnterPhotoMode += ActionOnEnterPhotoMode;
            General.AppState.OnExitPhotoMode += ActionClosePanel;

        }

        private void OnDisable()
        {
            General.AppState.OnEnterPhotoMode -= ActionOnEnterPhotoMode;
            General.AppState.OnExitPhotoMode -= ActionClosePanel;
        }

        void Start()
        {
            m_listButtons.Add(m_btnExitPhotoMode);
        }

        private void ActionClosePanel()
        {
            UnshowAllButtons();
            m_panelHolder.SetActive(false);
        }

        private void ActionOnEnterPhotoMode()
        {
            m_panelHolder.SetActive(true);
            UnshowAllButtons();
            ShowButton("ExitPhotoMode");
        }


        private void ShowButton(string buttonName)
        {
            if (m_alreadyShowingAButton)
                return;

            switch (buttonName)
            {
                case "ExitPhotoMode":
                    m_btnExitPhotoMode.SetActive(true);
                    break;
                default:
                    break;
            }

            // This is set even for an unknown name, so an unknown name still blocks later calls
            // until the buttons are cleared.
            m_alreadyShowingAButton = true;
        }

        private void UnshowAllButtons()
        {
            foreach(var button in m_listButtons)
            {
                button.SetActive(false);
            }
            m_alreadyShowingAButton = false;

        }

        public void OnClickBtnExitPhotoMode()
        {
            General.AppState.SetApplicationMode(General.AppState.PossibleStates.POINT_CLOUD_MODE, true, null);
        }
    }

}
