/*
 * On each enable, sets the caption's range labels: the minimum is always 0 and the maximum is the
 * radiation manager's MaxMeanDoseRate, in invariant culture.
 */
using System.Globalization;
using Script.General.Managers;
using TMPro;
using UnityEngine;

namespace Script.Dosimetry.UI.DosimetryCenter
{
    public class MeanDoseColorCaption : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_minMeanDoseRate;
        [SerializeField] private TMP_Text m_maxMeanDoseRate;

        private void OnEnable()
        {
            var radiationManager = GlobalManager.Instance.DosimetryModuleManager.RadiationManager;
            m_maxMeanDoseRate.text = radiationManager.MaxMeanDoseRate.ToString(CultureInfo.InvariantCulture);
            m_minMeanDoseRate.text = 0.ToString();
        }
    }
}
