using System.Collections;
using Script.Dosimetry.Devices;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Dosimetry.UI.AdvancedDosimeter.Panels
{
    /// <summary>
    /// Drives mission recording: the record button toggles between starting and stopping a mission,
    /// and step simulation is only enabled while one is recorded.
    /// </summary>
    public class ADMissionPanel : MonoBehaviour
    {
        DosimetryModuleManager m_dmm;

        [SerializeField]
        TMP_Text m_recordBText;
        [SerializeField]
        GameObject m_recordImg;
        [SerializeField]
        GameObject m_stopImg;
        [SerializeField]
        TMP_Text m_missionIDText;



        [SerializeField]
        VRButton m_simulateStepB;
        [SerializeField]
        VRButton m_recordB;

        [SerializeField]
        GameObject m_simulatedStepPanel;

        private void Awake()
        {
            m_dmm = GlobalManager.Instance.DosimetryModuleManager;

            // deactivated because activated after a click on record
            m_simulateStepB.interactable = false;
        }

        public void OnSimulateStepBClick()
        {

            // activate simulate step panel
            m_simulatedStepPanel.SetActive(true);

            // deactivate 
            m_recordB.gameObject.SetActive(false);
            m_simulateStepB.gameObject.SetActive(false);
        }

        /// <summary>
        /// /!\ Need to be a coroutine /!\
        /// Disable the button between duration in seconds in order to have only one click even
        /// if the user clicks several times.
        /// </summary>
        /// <param name="b"> Clicked button </param>
        /// <param name="duration"> Duration in seconds </param>
        /// <returns></returns>
        static IEnumerator DisableButtonForXSeconds(Selectable b, float duration)
        {
            b.interactable = false;
            yield return new WaitForSeconds(duration);
            b.interactable = true;
        }

        public void RecordBClick()
        {


            // Reads the state before toggling, so isInMission below is the state before this
            // click.
            bool isInMission = m_dmm.ToolManager.CurrentDosimeterBehaviour.IsInMission;

            if (!isInMission)
            {
                // start a mission
                int mID = m_dmm.MissionManager.StartMissionRecord();

                m_missionIDText.text = "Mission " + mID;
                m_recordBText.text = "Stop";

                m_simulateStepB.interactable = true;
            }
            else
            {
                // stop a mission
                m_missionIDText.text = "Mission";
                m_dmm.MissionManager.StopMissionRecord();

                m_recordBText.text = "Enregistrer";

                m_simulateStepB.interactable = false;
            }

            // Passing the old state shows the stop image right after starting and the record image
            // right after stopping.
            ToggleRecordAndStopImg(isInMission);

            // The short lockout keeps a double click in VR from starting and immediately stopping
            // a mission.
            StartCoroutine(DisableButtonForXSeconds(m_recordB, 0.4f));
        }

        void ToggleRecordAndStopImg(bool isInMission)
        {
            m_stopImg.SetActive(!isInMission);
            m_recordImg.SetActive(isInMission);
        }

        public void EnableButtons()
        {
            m_recordB.gameObject.SetActive(true);
            m_simulateStepB.gameObject.SetActive(true);
        }

        /// <summary>
        /// Closing this panel also closes the step panel and restores the buttons, so reopening
        /// never shows them hidden.
        /// </summary>
        private void OnDisable()
        {
            m_simulatedStepPanel.SetActive(false);
            EnableButtons();
            m_recordB.interactable = true;
        }
    }
}
