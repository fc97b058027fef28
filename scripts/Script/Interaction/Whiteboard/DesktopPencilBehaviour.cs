/*
 * Adapts the pencil for desktop use: the pencil sits on a GameObject that carries a Hand, and
 * trigger state inside collision callbacks drives the strokes instead of plane fixing. Awake
 * replaces the base setup: it adds a small sphere collider on the tip and makes this object the
 * default tip and writing transform. The enter, fixing, Update and color-change logic do nothing.
 * OnCollisionStay alone starts a stroke on trigger press, writes while the trigger is held, and
 * flushes on release; OnCollisionExit flushes on leaving the board.
 */
using Script.Interaction;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Interaction.Whiteboard
{
    public class DesktopPencilBehaviour : PencilBehaviour
    {
        private SphereCollider m_sphereCollider;

        protected override void Awake()
        {
            if (!m_pointe)
            {
                m_pointe = gameObject;
            }

            // The collider added here is destroyed again in OnDestroy.
            m_sphereCollider = m_pointe.AddComponent<SphereCollider>();
            m_sphereCollider.radius = 0.05f;

            if (!m_pointeTrForFixingAndWriting)
            {
                m_pointeTrForFixingAndWriting = m_pointe.transform;
            }
        }

        public override void ChangeAttributes()
        {
            //We don't need to, because we are using vertex color directly, and since this constructor is loaded
            //before the Start() method, the var cannot be correctly destroy.
        }

        public override void OnCollisionEnter(Collision collision)
        {
        }

        protected override void FixToWhiteboardSpace(WhiteBoardBehaviour whiteBoard)
        {
            //nothing
        }

        protected override void Update()
        {
            //nothing
        }

        public override void OnCollisionExit(Collision collision)
        {
            // Leaving the board mid-stroke flushes pending messages and drops the board, so Write
            // stops drawing until the next trigger press sets it again.
            if (collision.gameObject.name == "Cube" && _whiteBoardBehaviour)
            {
                _whiteBoardBehaviour.SendTheRestOfTheMessages();
                _whiteBoardBehaviour = null;
            }
        }

        public override void OnCollisionStay(Collision collision)
        {
            //In real conditions, the pencil is guided by the controllers, transforms it position from here
            //So this path is only for the desktop version
            
            Hand hand = GetComponent<Hand>();
            if (hand)
            {
                if (hand.GetBestGrabbingType(GrabTypes.Trigger) == GrabTypes.Trigger)
                {
                    // While the trigger is held, the press frame starts the stroke, the release
                    // frame flushes it, and every other frame writes.
                    if (hand.GetGrabStarting(GrabTypes.Trigger) == GrabTypes.Trigger)
                    {
                        InitializationOnEnter(collision);
                    }
                    else if (hand.GetGrabEnding(GrabTypes.Trigger) == GrabTypes.Trigger)
                    {
                        if (_whiteBoardBehaviour)
                        {
                            _whiteBoardBehaviour.SendTheRestOfTheMessages();
                            _whiteBoardBehaviour = null;
                        }
                    }
                    else if (hand.GetBestGrabbingType(GrabTypes.Trigger) == GrabTypes.Trigger)
                    {
                        ContactPoint contact = collision.GetContact(0);
                        collidingObject = contact.thisCollider.gameObject;
                        // thisCollider is the pencil's own collider, so only contacts made by the
                        // tip draw.
                        if (collidingObject == m_pointe)
                        {
                            Write(hand);
                        }
                    }
                }
            }
        }

        private void OnDestroy()
        {
            if (m_sphereCollider)
            {
                Destroy(m_sphereCollider);
            }
        }
    }
}
