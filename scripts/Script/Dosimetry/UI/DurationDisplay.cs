/*
 * Shows the dosimeter's mission duration as a clock time, refreshed each frame while the dosimeter
 * is in a mission. Duration is truncated to whole seconds and added to an empty DateTime, so
 * 3725.9 s shows 1:02:05 in the culture's long time format. Durations of a day or more wrap past
 * midnight.
 */
using System;
using Script.Dosimetry.Devices;
using TMPro;
using UnityEngine;

namespace Script.Dosimetry.UI
{
    public class DurationDisplay : MonoBehaviour
    {
        private TMP_Text m_text;
        [SerializeField] private DosimeterBehaviour m_dosimeterBehaviour;

        private void Awake()
        {
            m_text = GetComponent<TMP_Text>();
        }

        private void Update()
        {
            if (m_dosimeterBehaviour is null) return;

            if (m_dosimeterBehaviour.IsInMission)
            {
                SetDurationText();
            }
        }

        private void SetDurationText()
        {
            DateTime t = new DateTime().AddSeconds((int) m_dosimeterBehaviour.Duration);
            m_text.text = t.ToLongTimeString();
        }
    }
}
