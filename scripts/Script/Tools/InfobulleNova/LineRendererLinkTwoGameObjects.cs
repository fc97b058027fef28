/*
 * Draws a two-point line between two scene objects and measures the distance between them. The
 * line is set once in Start, so UpdateLineRenderer must be called again whenever either object
 * moves.
 */
using UnityEngine;

namespace Script.Tools.InfobulleNova
{
    public class LineRendererLinkTwoGameObjects : MonoBehaviour
    {
        [SerializeField]
        private LineRenderer m_lineRenderer;
        [SerializeField]
        private GameObject m_sourceGO;
        [SerializeField]
        private GameObject m_destinationGO;
    
        private void Start()
        {
            UpdateLineRenderer();
        }
    
        public void UpdateLineRenderer()
        {
            m_lineRenderer.SetPosition(0, m_sourceGO.transform.position);
            m_lineRenderer.SetPosition(1, m_destinationGO.transform.position);
        }

        /// <summary>
        /// Returns 0 if either object's own active flag is off. Otherwise it returns the live world
        /// distance, even if the line has not been updated.
        /// </summary>
        public float GetLineLength()
        {
            if (!m_sourceGO.activeSelf || !m_destinationGO.activeSelf) 
                return 0;
            Vector3 pos1 = m_sourceGO.transform.position;
            Vector3 pos2 = m_destinationGO.transform.position;
            return Vector3.Distance(pos1, pos2);
        }
    }
}
