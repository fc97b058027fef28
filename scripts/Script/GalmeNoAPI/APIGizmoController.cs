/*
 * Translation and rotation gizmo for API objects, built from three axis parts and three torus
 * parts. Grabbing a part forwards the grab to the ObjectController and hides all five other parts.
 * Releasing detaches the grab, updates the saved session when exactly one reference object is
 * held, and shows every part again. Changing mode or the global/local setting aligns the gizmo
 * with the controller's rotation.
 */
using Script.AbstractClasses;
using Script.Tools.InfobulleNova;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.GalmeNoAPI
{
    public class APIGizmoController : GalmeNoGizmoController
    {
        /// <summary>
        /// Set by either InitializeGizmoController overload; AttachToHand and DetachFromHand
        /// dereference it.
        /// </summary>
        [SerializeField] private ObjectController m_objectController;
        [SerializeField] private GizmoPart m_xAxe, m_yAxe, m_zAxe, m_xTorus, m_yTorus, m_zTorus;

        void Start()
        {
            InitializeGizmo();
        }

        void InitializeGizmo()
        {
            m_xAxe.gameObject.SetActive(true);
            m_yAxe.gameObject.SetActive(true);
            m_zAxe.gameObject.SetActive(true);
            m_xTorus.gameObject.SetActive(true);
            m_yTorus.gameObject.SetActive(true);
            m_zTorus.gameObject.SetActive(true);
        }

        public void InitializeGizmoController(ObjectController cubeController)
        {
            m_objectController = cubeController;
        }

        /// <summary>
        /// Each listed axis hides the five other parts and leaves the grabbed one visible. An axis
        /// type with no case leaves all parts shown.
        /// </summary>
        public override void AttachToHand(Hand mAttachedHand, GizmoPart gizmoPart, bool isGizmoMiniature = false)
        {
            GizmoPart.AxisType axis = gizmoPart.GetAxisType();
            m_objectController.AttachToHand(mAttachedHand, gizmoPart);
            switch (axis)
            {
                case GizmoPart.AxisType.XTranslation:
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xTorus.gameObject.SetActive(false);
                    m_yTorus.gameObject.SetActive(false);
                    m_zTorus.gameObject.SetActive(false);
                    break;
                        
                case GizmoPart.AxisType.YTranslation:
                    m_xAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xTorus.gameObject.SetActive(false);
                    m_yTorus.gameObject.SetActive(false);
                    m_zTorus.gameObject.SetActive(false);
                    break;
                        
                case GizmoPart.AxisType.ZTranslation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_xTorus.gameObject.SetActive(false);
                    m_yTorus.gameObject.SetActive(false);
                    m_zTorus.gameObject.SetActive(false);
                    break;

                case GizmoPart.AxisType.XRotation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_yTorus.gameObject.SetActive(false);
                    m_zTorus.gameObject.SetActive(false);
                    break;
                        
                case GizmoPart.AxisType.YRotation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xTorus.gameObject.SetActive(false);
                    m_zTorus.gameObject.SetActive(false);
                    break;
                        
                case GizmoPart.AxisType.ZRotation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xTorus.gameObject.SetActive(false);
                    m_yTorus.gameObject.SetActive(false);
                    break;
            }
        }

        public override void DetachFromHand(Hand mAttachedHand)
        {
            m_objectController.DetachFromHand();
            // The session is updated only when exactly one reference object exists and it carries
            // an APISavableObject.
            if (m_objectController.GetReferenceObjects().Count == 1)
            {
                APISavableObject savableObject = m_objectController.GetReferenceObjects()[0].GetComponent<APISavableObject>();
                if (savableObject != null) savableObject.UpdateSession();
            }

            InitializeGizmo();
        }

        /// <summary>
        /// Stores the mode, realigns the gizmo and shows all parts again.
        /// </summary>
        public override void ForceModeTo(Mode mode)
        {
            m_mode = mode;
            InitializeGlobalOrLocal();
            InitializeGizmo();
        }

        protected void InitializeGlobalOrLocal()
        {
            // The gizmo always copies the controller's rotation, whichever GlobalOrLocal value
            // ChangeGlobalOrLocalTo receives.
            transform.transform.rotation = m_objectController.transform.rotation;
        }

        public override void ChangeGlobalOrLocalTo(GlobalOrLocal globalOrLocal)
        {
            InitializeGlobalOrLocal();
        }

        /// <summary>
        /// Stores the controller only, the same as the one-argument overload.
        /// </summary>
        public override void InitializeGizmoController(ObjectController cubeController, GizmoController myGizmoMiniature)
        {
            m_objectController = cubeController;
        }
    }
}
