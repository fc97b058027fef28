/*
 * Shows the dosimeter's cumulated dose each frame during a mission. The panel turns green, yellow
 * or red against the current accumulated-dose thresholds from the tool manager. Outside a mission,
 * the text and color stay as they were.
 */
using Script.Dosimetry.Devices;
using Script.General.Managers;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Dosimetry.UI.AdvancedDosimeter
{
    public class DoseDisplay : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_panel;
        TextMeshProUGUI m_text;
        private Image m_panelImage;
        [SerializeField]
        DosimeterBehaviour m_dosimeterBehaviour;

        private void Awake()
        {
            m_panelImage = m_panel.GetComponent<Image>();
            m_panelImage.color = Color.green;
            m_text = GetComponent<TextMeshProUGUI>();
        }

        private void Update()
        {
            if (m_dosimeterBehaviour.IsInMission)
            {
                SetAccumulatedDoseText();
            }
        }

        private void SetAccumulatedDoseText()
        {
            Thresholds currentThresholds = GlobalManager.Instance.DosimetryModuleManager.ToolManager.CurrentThresholds;
            if (m_dosimeterBehaviour.CumulatedDoseValue < currentThresholds.SafetyAccumulatedDose)
            {
                m_panelImage.color = Color.green;
            }

            // Here safety is inclusive and max exclusive: with safety 10 and max 20, a dose of 15
            // turns the panel yellow and a dose of 20 turns it red.
            if (m_dosimeterBehaviour.CumulatedDoseValue >= currentThresholds.SafetyAccumulatedDose &&
                m_dosimeterBehaviour.CumulatedDoseValue < currentThresholds.MaxAccumulatedDose)
            {
                m_panelImage.color = Color.yellow;
            }

            if (m_dosimeterBehaviour.CumulatedDoseValue >= currentThresholds.MaxAccumulatedDose)
            {
                m_panelImage.color = Color.red;
            }

            float cumulatedDose = m_dosimeterBehaviour.CumulatedDoseValue;

            // The dose is rounded to five decimals, so 0.1234567 shows as 0.12346 µSv.
            m_text.text = Math.Round(cumulatedDose, 5) + " µSv";
        }

    }
}
