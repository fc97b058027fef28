/*
 * Toggle handlers that show or hide hotspots and ALARA zones, found as children of the "Hotspot"
 * and "AlaraZone" objects under the dosimetry root. Hotspots are shown by changing the materials
 * of nearby octree nodes, while zones are simply activated or deactivated.
 */
using Script.Dosimetry;
using Script.Dosimetry.Radiations;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Dosimetry.UI.AdvancedDosimeter.Panels
{
    public class ADSourcesPanel : MonoBehaviour
    {
        [SerializeField]
        Toggle m_visualizeHotspotToggle;
        [SerializeField]
        Toggle m_visualizeAlaraZoneToggle;

        public void OnVisualizeHotspotToggleValueChanged()
        {
            bool toVisualize = m_visualizeHotspotToggle.isOn;
            // Enumerating a Transform yields only its direct children, so only hotspots placed
            // directly under this object are reached.
            foreach (Transform item in GlobalManager.Instance.DosimetryMainGo.transform.Find("Hotspot"))
            {
                HotspotBehaviour hs = item.GetComponent<HotspotBehaviour>();
                if (!hs)
                    return;

                if (toVisualize)
                    hs.Visualize();
                else
                    hs.Hide();
            }
        }

        public void OnVisualizeAlaraZoneToggleValueChanged()
        {
            bool toVisualize = m_visualizeAlaraZoneToggle.isOn;

            foreach (Transform item in GlobalManager.Instance.DosimetryMainGo.transform.Find("AlaraZone"))
            {
                AlaraZoneBehaviour hs = item.GetComponent<AlaraZoneBehaviour>();
                if (!hs)
                    return;

                // Zones are made inactive by their Initialize, so this call is what makes them
                // visible.
                hs.gameObject.SetActive(toVisualize);
            }
        }
    }
}
