/*
 * Fills five text fields with a mission's name, duration, accumulated dose, maximum dose rate and
 * description. Both SetProperties overloads build the same localized labels from the Dosimetry
 * table: one takes raw values, the other reads them from a Mission. ResetProperties uses the raw
 * overload with zeros to show a localized no-mission message.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Script.Dosimetry.UI.DosimetryCenter
{
    public class DCMissionPropertiesPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_nameText;
        [SerializeField] private TMP_Text m_durationText;
        [SerializeField] private TMP_Text m_accDoseText;
        [SerializeField] private TMP_Text m_maxDoseText;
        [SerializeField] private TMP_Text m_descriptionText;

        public void SetProperties(string missionName, float duration, float accDose, float maxDose, string description)
        {
            m_nameText.text = missionName;
            // Seconds are added to DateTime's minimum. For example, 3725 gives 1 h 2 min 5 sec.
            // The day is not shown, so 90000 s (25 h) reads 1 h 0 min 0 sec, and fractions of a
            // second are dropped. A negative duration falls before DateTime.MinValue and throws.
            DateTime dt = new DateTime().AddSeconds(duration);
            string durationInfo = LocalizationUtil.GetLocalizedString("Dosimetry", "Duration");
            string accDoseInfo = LocalizationUtil.GetLocalizedString("Dosimetry", "Accumulated dose");
            string maxDoseInfo = LocalizationUtil.GetLocalizedString("Dosimetry", "Max measured dose rate");
            m_durationText.text =  durationInfo + " : " + dt.Hour + " h " + dt.Minute + " min " + dt.Second + " sec";
            // Invariant culture keeps '.' as the decimal separator in every locale, e.g. "12.5
            // µSv".
            m_accDoseText.text = accDoseInfo + " : " + accDose.ToString(CultureInfo.InvariantCulture) + " µSv";
            m_maxDoseText.text = maxDoseInfo + " : " + maxDose.ToString(CultureInfo.InvariantCulture) +" µSv/h" ;

            m_descriptionText.text = description;
        }

        public void SetProperties(Mission.Mission mission)
        {
            m_nameText.text = mission.Name;
            // Same conversion and wrap at 24 hours as the raw overload.
            DateTime dt = new DateTime().AddSeconds(mission.Duration);
            string durationInfo = LocalizationUtil.GetLocalizedString("Dosimetry", "Duration");
            string accDoseInfo = LocalizationUtil.GetLocalizedString("Dosimetry", "Accumulated dose");
            string maxDoseInfo = LocalizationUtil.GetLocalizedString("Dosimetry", "Max measured dose rate");
            m_durationText.text =  durationInfo + " : " + dt.Hour + " h " + dt.Minute + " min " + dt.Second + " sec";
            m_accDoseText.text = accDoseInfo + " : " + mission.AccumulatedDose.ToString(CultureInfo.InvariantCulture) + " µSv";
            m_maxDoseText.text = maxDoseInfo + " : " + mission.MaxDoseRateRecorded.ToString(CultureInfo.InvariantCulture) +" µSv/h" ;

            m_descriptionText.text = mission.Description;
        }

        public void ResetProperties()
        {
            var noMissionDisplayed = LocalizationUtil.GetLocalizedString("Dosimetry", "noMissionDisplayed");
            // The fields then read 0 h 0 min 0 sec, 0 µSv and 0 µSv/h, with an empty description.
            SetProperties(noMissionDisplayed, 0, 0, 0, "");
        }
    }
}
