/*
 * Narrows the base gizmo for a section plane: after the base sets up its handles, each override
 * hides the handles that do not apply to a plane.
 */
using System;
using Script.AbstractClasses;

namespace Script.Tools.InfobulleNova
{
    public class CrossSectionGizmoController : GizmoController
    {
        protected override void UpdateScaleGizmo()
        {
            // The base runs first so these deactivations override whatever it enabled; all three
            // plane handles stay hidden in scale mode.
            base.UpdateScaleGizmo();
            m_xyPlane.gameObject.SetActive(false);
            m_xzPlane.gameObject.SetActive(false);
            m_yzPlane.gameObject.SetActive(false);
        }

        /// <summary>
        /// Method allowing the initialization of the model used for the corresponding mode.
        /// </summary>
        protected override void InitializeMode()
        {
            base.InitializeMode();
            switch (m_mode)
            {
                // Translation hides the x and y axis handles and every plane handle; rotation
                // drops only the xy torus; Rescale and None keep the base setup, and any other
                // mode value throws.
                case Mode.Translation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    break;
                case Mode.Rotation:
                    m_xyTorus.gameObject.SetActive(false);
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
