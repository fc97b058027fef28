/*
 * Adapts the shared tactile screen behaviour to a key plan driven by mouse input. It does not move
 * anything itself: MoveTarget forwards each movement vector through OnMoveTarget, and the first
 * interaction is announced through OnFirstInteraction. CheckOverlayTactile is meant to be called
 * repeatedly with the pointer's world position and left-button state. A middle or left press
 * starts the interaction, a held button then drives ExecuteMovement, and a release calls
 * ExitTactile.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Script
{
    [RequireComponent(typeof(UIKeyplanBehaviour))]
    public class KeyPlanTactileScreenBehaviour : Script.Interaction.TactileScreenBehaviour
    {
        public UnityAction<Vector3> OnMoveTarget;
        public UnityAction OnFirstInteraction;
        /// <summary>
        /// Time.time at which the left-click interaction started, used to delay dragging until the
        /// button has been held for 0.25 s.
        /// </summary>
        public float m_leftClickStartTime = 0.0f;

        /// <summary>
        /// This empty override replaces the base Start, so no base startup logic runs for this
        /// component.
        /// </summary>
        protected override void Start()
        {
        }

        protected override void MoveTarget(Vector3 moveVector)
        {
            OnMoveTarget?.Invoke(moveVector);
        }

        protected override void InitializeFirstInteraction(Valve.VR.InteractionSystem.Hand hand, Vector3 firstWorldPos)
        {
            base.InitializeFirstInteraction(hand, firstWorldPos);

            OnFirstInteraction?.Invoke();
        }

        public void CheckOverlayTactile(Vector3 screenToWorldPoint, bool mouseButtonDown)
        {
            if (!FirstTactileInteractionDone)
            {
                // A middle press starts without setting IsLeftClicking, so later calls go to the
                // else branch, where a held middle button moves at once with no hold delay.
                if (InputManager.Instance.GetMouseButtonDown(2))
                {
                    InitializeFirstInteraction(null, screenToWorldPoint);
                    FirstTactileInteractionDone = true;
                    return;
                }

                if (mouseButtonDown)
                {
                    InitializeFirstInteraction(null, screenToWorldPoint);
                    FirstTactileInteractionDone = true;
                    m_leftClickStartTime = Time.time;
                    IsLeftClicking = true;
                }

                // The first call only starts the interaction, so movement begins on the next call
                // at the earliest.
                return;
            }

            // if first interaction is done and mouse is left clicking
            // wait and if it is still pressing --> do stuff
            if (IsLeftClicking && InputManager.Instance.GetMouseButton(0))
            {
                // For example, a click at t = 3.00 drags only after t = 3.25, so a short tap does
                // not move the plan.
                if (Time.time - m_leftClickStartTime > 0.25f)
                {
                    ExecuteMovement(transform.InverseTransformPoint(screenToWorldPoint));
                }
            }
            else
            {
                if (InputManager.Instance.GetMouseButton(2))
                {
                    ExecuteMovement(transform.InverseTransformPoint(screenToWorldPoint));
                    return;
                }

                // Reached when neither a held left click nor a held middle button applies, which
                // ends the tactile interaction and clears the left-click state.
                ExitTactile();
                IsLeftClicking = false;
            }
        }
    }
}
