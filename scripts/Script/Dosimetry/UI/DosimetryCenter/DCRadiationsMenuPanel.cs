/*
 * Fills a table with one line per room mean-dose emitter from the radiation manager each time the
 * panel is enabled, and removes those lines when it is disabled. A null or empty emitter list
 * shows a fallback text instead of lines. The toggle handler forwards its state to the 2D
 * mean-dose display.
 */
using System.Collections.Generic;
using System.Globalization;
using Script.Dosimetry.Radiations;
using Script.Dosimetry.UI.MeanDosePerRoomPlan;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Dosimetry.UI.DosimetryCenter
{
    public class DCRadiationsMenuPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_meanDosePerRoomDataText;
        [SerializeField] private Transform m_tableHolder;
        [SerializeField] private GameObject m_tableLine;
        
        [SerializeField] private Toggle m_toggleMeanDose2DDisplay;
        [SerializeField] private MeanDose2DDisplayBehaviour m_meanDose2DDisplayBehaviour;

        private void OnEnable()
        {
            LoadMeanDosePerRoomDataInUIv2();
        }

        private void OnDisable()
        {
            UnLoadMeanDosePerRoomDataInUIv2();
        }

        private void LoadMeanDosePerRoomDataInUIv2()
        {
            // Hidden first so the fallback text only appears when there is no data.
            m_meanDosePerRoomDataText.gameObject.SetActive(false);
            List<RoomMeanDoseEmitter> roomMeanDoseEmitters =
                GlobalManager.Instance.DosimetryModuleManager.RadiationManager.RoomMeanDoseEmitters;
            if (roomMeanDoseEmitters == null || roomMeanDoseEmitters?.Count == 0)
            {
                m_meanDosePerRoomDataText.gameObject.SetActive(true);
                return;
            }

            foreach (var roomMeanDoseEmitter in roomMeanDoseEmitters)
            {
                // Each line is a prefab instance under the table holder. It shows the emitter's
                // GameObject name and its dose rate in invariant culture, e.g. "0.35 µSv/h".
                TableLine tableLine = Instantiate(m_tableLine, m_tableHolder).GetComponent<TableLine>();
                tableLine.RoomCellText.text = roomMeanDoseEmitter.name;
                tableLine.DoseRateCellText.text = roomMeanDoseEmitter.DoseRate.ToString(CultureInfo.InvariantCulture) + " µSv/h";
            }
        }

        private void UnLoadMeanDosePerRoomDataInUIv2()
        {
            foreach (Transform child in m_tableHolder)
            {
                // The holder's first child is kept; only the children after it are destroyed.
                if (child == m_tableHolder.transform.GetChild(0))
                {
                    continue;
                }
                Destroy(child.gameObject);
            }
        }

        public void OnToggleValueChanged()
        {
            // Setting Display colors the rooms and shows the caption, or hides both.
            m_meanDose2DDisplayBehaviour.Display = m_toggleMeanDose2DDisplay.isOn;
        }
    }
    
}
