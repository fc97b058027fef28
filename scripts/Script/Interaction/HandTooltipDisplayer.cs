/*
 * Shows one WorldTooltip at a time on the hand: DisplayTooltip activates the hand tooltip object,
 * points its localized text at the tooltip's table and key and remembers it, and Update then draws
 * a line from m_startPoint to that tooltip's position. StopDisplayTooltip only acts for the
 * tooltip currently shown, so a late stop from a tooltip that was already replaced leaves the new
 * one visible.
 */
using Script.IHM.Vr;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace Script.Interaction
{
    public class HandTooltipDisplayer : MonoBehaviour
    {

        [SerializeField]
        private GameObject m_instanceOfHandTooltip;

        [SerializeField]
        private LocalizeStringEvent m_localizeStringEvent;

        [SerializeField]
        private LineRenderer m_lineRenderer;

        [SerializeField]
        private GameObject m_startPoint;

        [SerializeField]
        private GameObject m_endPoint;

        private WorldTooltip m_displayedTooltip;

        void Start()
        {

        }

        void Update()
        {
            UpdateLineRenderer();
        }

        private void UpdateLineRenderer()
        {
            // Nothing to draw while no tooltip is shown.
            if (!m_displayedTooltip)
                return;

            m_endPoint.transform.position = m_displayedTooltip.transform.position;
            m_lineRenderer.SetPositions(new Vector3[] { m_startPoint.transform.position, m_endPoint.transform.position });
        }

        public void DisplayTooltip(WorldTooltip worldTooltip)
        {
            // Asking again for the tooltip already shown skips the string refresh.
            if (worldTooltip == m_displayedTooltip)
                return;

            m_instanceOfHandTooltip.SetActive(true);

            if (m_localizeStringEvent)
            {
                m_localizeStringEvent.StringReference =
                    new LocalizedString(worldTooltip.TableName, worldTooltip.TableKey);
                m_localizeStringEvent.RefreshString();
            }

            m_displayedTooltip = worldTooltip;
        }

        public void StopDisplayTooltip(WorldTooltip worldTooltip)
        {
            if (worldTooltip != m_displayedTooltip)
                return;

            m_instanceOfHandTooltip.SetActive(false);
            m_displayedTooltip = null;
        }
    }
}
