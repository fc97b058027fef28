/*
 * Shows the dosimeter's dose rate each frame on a panel colored against the dose-rate thresholds,
 * and blinks a recording marker while a mission runs. Update handles the text and color.
 * FixedUpdate drives the blink with a timer and hides the marker outside a mission.
 */
using Script.Dosimetry.Devices;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Dosimetry.UI.AdvancedDosimeter
{
    public class RateDisplay : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_panel;
        [SerializeField]
        private GameObject m_recBlinker;
        TMP_Text m_text;
        Image m_panelImage;
        [SerializeField]
        DosimeterBehaviour m_dosimeterBehaviour;
        const float BLINK_DELAY = 0.8f;
        float m_blinkTimer;

        private void Awake()
        {
            m_panelImage = m_panel.GetComponent<Image>();
            m_text = GetComponent<TMP_Text>();
        }

        // Update is called once per frame
        void Update()
        {
            if (m_dosimeterBehaviour)
            {
                SetDoseRateText();
            }
        }

        private void FixedUpdate()
        {
            if (!m_dosimeterBehaviour)
                return;

            if (!m_dosimeterBehaviour.IsInMission)
            {

                // The timer is not reset here, so blinking resumes from its stored value when the
                // next mission starts.
                m_recBlinker.SetActive(false);
                return;
            }

            // The test runs before the increment, and the delay is subtracted rather than reset.
            // With a 0.02 s step, the marker first flips on about the 42nd step and then about
            // every 40 steps, or 0.8 s, without drift.
            if (m_blinkTimer > BLINK_DELAY)
            {
                ToggleRecText();
                m_blinkTimer -= BLINK_DELAY;
            }
            m_blinkTimer += Time.fixedDeltaTime;
        }

        void ToggleRecText()
        {
            m_recBlinker.SetActive(!m_recBlinker.activeInHierarchy);
        }

        void SetDoseRateText()
        {
            Thresholds currentThresholds = GlobalManager.Instance.DosimetryModuleManager.ToolManager.CurrentThresholds;

            if (m_dosimeterBehaviour.DoseRateValue < currentThresholds.SafetyDoseRate)
            {
                m_panelImage.color = Color.green;
            }

            // When safety is below max, exactly one color applies: below safety green, from safety
            // up to max yellow, at max or above red.
            if (m_dosimeterBehaviour.DoseRateValue < currentThresholds.MaxDoseRate
                && m_dosimeterBehaviour.DoseRateValue >= currentThresholds.SafetyDoseRate)
            {
                m_panelImage.color = Color.yellow;
            }

            if (m_dosimeterBehaviour.DoseRateValue >= currentThresholds.MaxDoseRate)
            {
                m_panelImage.color = Color.red;
            }

            m_text.text = m_dosimeterBehaviour.DoseRateValue + " µSv/h";
        }



    }
}
