using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Script.Tools
{
    public class GhostLineRenderer : MonoBehaviour {
        /// <summary>
        /// Fixed width in world units, applied to both ends once in Start.
        /// </summary>
        private const float LineWidth = 0.02f;
        #region _SERIALIZE FIELDS_

        [SerializeField]
        private LineRenderer m_lineRenderer;

        #endregion _SERIALIZE FIELDS_

        private Vector3 m_position;
        private Vector3 m_projectedPosition;
        
        void Start()
        {
            m_lineRenderer.startWidth = LineWidth;
            m_lineRenderer.endWidth = LineWidth;
        }

        private void Update()
        {
       
        }
        
        /// <summary>
        /// Draws a two-point line from position to projectedPosition. SetPosition does nothing
        /// while no LineRenderer is assigned, and it also brings the line back after Undisplay.
        /// </summary>
        public void SetPosition(Vector3 position, Vector3 projectedPosition)
        {
            if (!m_lineRenderer)
            {
                return;
            }
            m_lineRenderer.positionCount = 2;
            m_position = position;
            m_projectedPosition = projectedPosition;
            m_lineRenderer.SetPosition(0,position);
            m_lineRenderer.SetPosition(1, projectedPosition);
        }

        /// <summary>
        /// Hides the line by removing its points, and keeps the renderer enabled.
        /// </summary>
        public void Undisplay( )
        {
            m_lineRenderer.positionCount = 0;
        }
    }
}
