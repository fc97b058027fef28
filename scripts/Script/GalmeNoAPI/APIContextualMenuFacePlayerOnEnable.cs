/*
 * Turns a context-menu holder to face the user's camera and puts it back. Awake records the
 * holder's local pose, SetPositionInFrontOfUser turns and offsets it toward the camera, and
 * SetPositionToDefault restores the recorded pose.
 */
using Script.IHM;
using UnityEngine;

namespace Script.GalmeNoAPI
{
    public class APIContextualMenuFacePlayerOnEnable : MonoBehaviour
    {
        [SerializeField]
        private Transform m_contextMenuHolderTransform;
        [SerializeField]
        private float m_minDistanceContextMenuFromAPI = 0.05f;
        
        private Vector3 m_defaultLocalPos;
        private Quaternion m_defaultLocalRot;

        private void Awake()
        {
            m_defaultLocalPos = m_contextMenuHolderTransform.localPosition;
            m_defaultLocalRot = m_contextMenuHolderTransform.localRotation;
        }

        public void SetPositionInFrontOfUser()
        {
            // The offset uses forward while the holder still points at the camera, so it moves
            // toward the user before being flipped and turned upright. The offsets add up across
            // calls unless SetPositionToDefault runs in between.
            m_contextMenuHolderTransform.LookAt(VSPlayer.Instance.GetCurrentCameraTransform().position);
            m_contextMenuHolderTransform.position += m_contextMenuHolderTransform.forward * m_minDistanceContextMenuFromAPI;
            
            // To look the right side of the contextual menu
            m_contextMenuHolderTransform.Rotate(0f, 180f, 0f);
            
            // Keep the menu upright
            m_contextMenuHolderTransform.rotation = Quaternion.FromToRotation(m_contextMenuHolderTransform.up, Vector3.up) *
                                  m_contextMenuHolderTransform.rotation;
        }

        public void SetPositionToDefault()
        {
            m_contextMenuHolderTransform.localPosition = m_defaultLocalPos;
            m_contextMenuHolderTransform.localRotation = m_defaultLocalRot;
        }
    }
}
