/*
 * Turns vertical hand motion during a grip into stepped moves of a plates slider. HandHoverUpdate
 * starts a grab only if the Photon helper grants control of m_handler, then records the hand's
 * height and resets all drawers. Each Update afterwards passes the height change since the last
 * frame to the handler. Control is released once the grip ends or the hand reference becomes null.
 */
using Script.Network.Photon;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script
{
    public class DrawerVerticalMovementBehaviour : MonoBehaviour
    {
        public PlatesSliderBehaviour m_handler;
        public float param = 1;
        private float m_startHeight;
        private bool m_attached;
        private Hand m_handInUse;
        

        // Update is called once per frame
        void Update()
        {
            CheckIfAttachedToHand();
        }

        private void CheckIfAttachedToHand()
        {
            if (m_attached)
            {
                if (!m_handInUse)
                {
                    m_attached = false;
                    PhotonNetworkManager.Instance.PhotonNetworkHelper.ReleaseControl(m_handler);
                }
                else
                {
                    ProcessHandInput();
                }
            }
        }

        private void ProcessHandInput()
        {
            if (m_handInUse.IsGrabbingWithType(GrabTypes.Grip))
            {
                float deltah = m_handInUse.transform.position.y - m_startHeight;
                // With param 1 and the hand going from 1.20 to 1.15, deltah is -0.05, Step becomes
                // 0.05 and Up is called; a rising hand calls Down.
                m_handler.Step = param * Mathf.Abs(deltah);
                if (deltah <= 0) m_handler.Up();
                else m_handler.Down();
                // Rebases the reference height so the next frame measures only new movement.
                m_startHeight += deltah;
            }
            else
            {
                m_handInUse = null;
                m_attached = false;
                PhotonNetworkManager.Instance.PhotonNetworkHelper.ReleaseControl(m_handler);
            }
        }

        protected virtual void HandHoverUpdate(Hand hand)
        {
            GrabTypes startingGrabType = hand.GetGrabStarting();

            if (!m_attached && startingGrabType == GrabTypes.Grip)
            {
                if (PhotonNetworkManager.Instance.PhotonNetworkHelper.TryToTakeControl(m_handler))
                {
                    m_handInUse = hand;
                    m_startHeight = hand.transform.position.y;
                    m_attached = true;
                    m_handler.ResetAllDrawersPosition();
                }
            }
        }
    }
}
