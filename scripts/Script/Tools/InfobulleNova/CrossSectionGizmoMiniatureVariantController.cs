/*
 * Applies the same trimming as the full cross-section gizmo to the miniature variant, where each
 * handle has a ghost object that is hidden alongside it, so a hidden handle never leaves its ghost
 * visible.
 */
using System;
using Script.AbstractClasses;

namespace Script.Tools.InfobulleNova
{
    public class CrossSectionGizmoMiniatureVariantController : GizmoMiniatureVariantController
    {
        protected override void UpdateScaleGizmo()
        {
            // The base call comes first so the hides below win over anything it activated.
            base.UpdateScaleGizmo();
            m_xyPlane.gameObject.SetActive(false);
            m_xzPlane.gameObject.SetActive(false);
            m_yzPlane.gameObject.SetActive(false);
            
            // Ghosts are plain GameObjects, so they are toggled directly rather than through
            // gameObject.
            m_xyPlaneGhost.SetActive(false);
            m_xzPlaneGhost.SetActive(false);
            m_yzPlaneGhost.SetActive(false);
        }

        /// <summary>
        /// Method allowing the initialization of the model used for the corresponding mode.
        /// </summary>
        protected override void InitializeMode()
        {
            base.InitializeMode();
            switch (m_mode)
            {
                // Translation hides the x and y axes and the three planes, each together with its
                // ghost; rotation hides the xy torus and its ghost; an unknown mode throws
                // ArgumentOutOfRangeException.
                case Mode.Translation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xAxeGhost.SetActive(false);
                    m_yAxeGhost.SetActive(false);
                    
                    m_xyPlaneGhost.SetActive(false);
                    m_xzPlaneGhost.SetActive(false);
                    m_yzPlaneGhost.SetActive(false);
                    break;
                case Mode.Rotation:
                    m_xyTorus.gameObject.SetActive(false);
                    m_xyTorusGhost.SetActive(false);
                    break;
                case Mode.Rescale:
                case Mode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(m_mode), m_mode, null);
            }
        }
    }
}
