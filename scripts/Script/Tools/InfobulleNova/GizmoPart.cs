/*
 * Marks one grabbable handle of a gizmo by its axis type. While a SteamVR hand hovers over it, a
 * grab of the configured type stores that hand and passes it, along with this part, to the gizmo
 * controller's AttachToHand. From then on, each frame checks for the end of that grab type, sends
 * DetachFromHand when it comes, and forgets the hand.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;
using Script.AbstractClasses;

namespace Script.Tools.InfobulleNova
{
    public class GizmoPart : MonoBehaviour
    {
        #region PublicVariables

        public enum AxisType
        {
            XTranslation,
            YTranslation,
            ZTranslation,
            XRotation,
            YRotation,
            ZRotation,
            XYTranslation,
            XZTranslation,
            YZTranslation,
            Sphere,
            RescaleX,
            RescaleXBis,
            RescaleY,
            RescaleYBis,
            RescaleZ,
            RescaleZBis,
            UniformeScaling,
            // Names the tri-function gizmo controllers use for the same handles.
            X = XTranslation, Y = YTranslation, Z = ZTranslation,
            XY = XYTranslation, XZ = XZTranslation, YZ = YZTranslation,
            XYPlane = XYTranslation, XZPlane = XZTranslation, YZPlane = YZTranslation,
            XR = XRotation, YR = YRotation, ZR = ZRotation,
            XTorus = XRotation, YTorus = YRotation, ZTorus = ZRotation,
            XS = RescaleX, YS = RescaleY, ZS = RescaleZ,
            XRescale = RescaleX, YRescale = RescaleY, ZRescale = RescaleZ,
            Uniform = UniformeScaling, Uniforme = UniformeScaling,
        }
        public AxisType GetAxisType()
        {
            return m_axisType;
        }
        /// <summary>
        /// Only grabs of this type, Grip by default, start or end an attachment.
        /// </summary>
        [SerializeField]
        private GrabTypes m_attachGrabType = GrabTypes.Grip;

        #endregion
        
        #region SerializableVariables
            
        [SerializeField] private AxisType m_axisType;
        [SerializeField] private GalmeNoGizmoController m_GizmoController;
        
        #endregion
        
        #region PrivateVariables
            
        private Hand m_attachedHand;
        
        #endregion
        
        #region UnityMethods

        private void Update()
        {
            CheckForDetach();
        }

        /// <summary>
        /// Called by the SteamVR Interaction System on each frame a hand hovers over this object.
        /// </summary>
        private void HandHoverUpdate(Hand hand)
        {
            CheckForAttach(hand);
        }
        
        #endregion

        #region GizmoDetach

        private void CheckForDetach()
        {
            // Nothing to check until a grab has attached a hand.
            if(!m_attachedHand)
            {
                return;
            }
            if (m_attachedHand.GetGrabEnding(m_attachGrabType) == m_attachGrabType)
            {
                // The hand is cleared after the message is sent, so DetachFromHand receives the
                // hand that let go.
                SendDetachMsgToGizmoController();
                m_attachedHand = null;
            }
        }

        private void SendDetachMsgToGizmoController()
        {
            m_GizmoController.DetachFromHand(m_attachedHand);
        }
        
        #endregion

        #region GizmoAttach

        private void CheckForAttach(Hand hand)
        {
            if (hand.GetGrabStarting(m_attachGrabType) == m_attachGrabType)
            {
                m_attachedHand = hand;
                SendAttachMsgToGizmoController();
            }
        }
        
        private void SendAttachMsgToGizmoController()
        {
            // Passing this part lets the controller read the axis type of the grabbed handle.
            m_GizmoController.AttachToHand(m_attachedHand, this);
        }
        
        #endregion
    }
}
