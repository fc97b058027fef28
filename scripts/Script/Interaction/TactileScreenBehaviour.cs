/*
 * Lets the player drag a RectTransform's content by touching or pointing at this screen. A tactile
 * drag starts from the Interaction System hover messages when the hand pinches in VR, or when the
 * middle or left mouse button is pressed on the desktop; each frame the hand position is projected
 * onto the screen plane along the line from the camera and converted to local coordinates. A
 * pointing drag starts from OnRaycastHoverUpdate after a held pinch and projects the hand's UI ray
 * instead. Both share m_handInUse and m_lastLocalPosition, and ExecuteMovement turns the hand's UI
 * raycast off while dragging, which the exit methods turn back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VS;
using VS.Interaction;
using Script.Util;
using Script.Util.VsMathematics;
using Valve.VR.InteractionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine.UI;
using RootMotion.FinalIK;
using Script.Interaction.SelectionSystem;
using Script.Interaction;

namespace Script.Interaction
{
    [RequireComponent(typeof(DefaultSelectionnable))]
    public class TactileScreenBehaviour : MonoBehaviour
    {
        #region fields

        [SerializeField]
        private RectTransform m_rectTransformTarget;

        private bool m_firstTactileInteractionDone;
        /// <summary>
        /// Set when a desktop drag starts with the left button, so holding the left button keeps it
        /// going in CheckForUpdateTactile.
        /// </summary>
        private bool m_isLeftClicking;

        private bool m_firstRaycastInteractionDone;
        /// <summary>
        /// Set when the hand leaves the screen mid-drag, so ExitTactile knows to turn mouse-move
        /// input back on.
        /// </summary>
        private bool m_hoverEndedDuringDrag;

        #endregion

        #region Properties

        public bool FirstInteractionIsDone
        {
            get
            {
                return m_firstRaycastInteractionDone || m_firstTactileInteractionDone;
            }
        }

        public bool IsLeftClicking
        {
            get
            {
                return m_isLeftClicking;
            }
            set
            {
                m_isLeftClicking = value;
            }
        }

        public bool FirstTactileInteractionDone
        {
            get
            {
                return m_firstTactileInteractionDone;
            }
            set
            {
                m_firstTactileInteractionDone = value;
            }
        }
        #endregion

        private Vector3 m_lastLocalPosition = Vector3.zero;

        private Hand m_handInUse;
        private bool m_isVr;

        /// <summary>
        /// Start time of the current drag on the unscaled real-time clock, used for a 0.25 s delay
        /// in CheckForUpdateTactile.
        /// </summary>
        private double m_timeOfFirstInteraction;
        private Vector3 m_localDirVector;

        #region Unity Events

        protected virtual void Start()
        {
            InitializeScrollView();
        }

        private void InitializeScrollView()
        {
            if (!m_rectTransformTarget)
            {
                Debug.LogError("No PageContainer found on the object. Tactile behaviour won't work");
                return;
            }

        }

        private void OnHandHoverBegin(Hand hand)
        {
            m_hoverEndedDuringDrag = false;
            // Mouse-move input stays off while the hand hovers the screen; OnHandHoverEnd or
            // ExitTactile turns it back on.
            InputManager.ActivateMouseMoveInput(false);
        }

        private void OnHandHoverEnd(Hand hand)
        {
            // During a drag, turning mouse-move back on waits for ExitTactile.
            m_hoverEndedDuringDrag = m_firstTactileInteractionDone;
            if (!m_firstTactileInteractionDone)
                InputManager.ActivateMouseMoveInput(true);
        }

        private void HandHoverUpdate(Hand hand)
        {
            bool isMouseWheelClicked = InputManager.Instance.GetMouseButtonDown(2);
            bool isMouseLComplete = InputManager.Instance.GetMouseButtonDown(0);

            // Starts only when no tactile drag is active: a pinch starting this frame in VR, or a
            // middle or left press this frame on the desktop.
            if ((VSPlayer.Instance.IsVRMode() ? hand.GetGrabStarting(GrabTypes.Pinch) == GrabTypes.Pinch : isMouseWheelClicked || isMouseLComplete) && !m_firstTactileInteractionDone)
            {
                if (isMouseLComplete)
                {
                    m_isLeftClicking = true;
                }

                InitializeFirstInteraction(hand, hand.transform.position);

                m_firstTactileInteractionDone = true;
            }

            if (InputManager.Instance.GetMouseButtonUp(2) && m_firstTactileInteractionDone)
            {
                ExitTactile();
            }
        }

        protected virtual void InitializeFirstInteraction(Hand hand, Vector3 firstWorldPos)
        {
            InputManager.ProcessMouseMoveInput(false);
            m_handInUse = hand;
            // Stores the start point in the screen's local space, so the first move is measured
            // from where the drag began.
            m_lastLocalPosition = transform.InverseTransformPoint(firstWorldPos);
            m_timeOfFirstInteraction = Time.realtimeSinceStartupAsDouble;
        }

        protected virtual void Update()
        {
            CheckForUpdateTactile();
            CheckForUpdatePointing();
            // On the desktop, once neither the middle nor the left button is held, the touch drag
            // ends (in VR, releasing the pinch ends it); ExitTactile returns early when no drag is
            // active.
            if (!VSPlayer.Instance.IsVRMode() && !InputManager.Instance.GetMouseButton(2) && !InputManager.Instance.GetMouseButton(0))
                ExitTactile();
        }

        protected virtual void CheckForUpdatePointing()
        {
            // A pointing drag goes on while the pinch is held and ends on release.
            if (m_firstRaycastInteractionDone && m_handInUse)
            {
                if (m_handInUse.GetBestGrabbingType(GrabTypes.Pinch) == GrabTypes.Pinch)
                    ExecutePointing();
                else
                    ExitPointing();
            }
        }

        private void ExitPointing()
        {
            if (!m_firstRaycastInteractionDone)
                return;

            if (m_handInUse)
            {
                VSHand vsHand = (VSHand)m_handInUse;
                if (vsHand)
                    vsHand.AllowRaycastForUi = true;
                m_handInUse = null;
            }

            m_firstRaycastInteractionDone = false;
        }

        private void ExecutePointing()
        {
            Transform screenTransform = transform;
            Vector3 intersection = MathematicsUtils.IntersectionHandRaycastPlane((VSHand)m_handInUse, screenTransform.forward, screenTransform.position);

            // Frames with no valid ray-plane intersection are skipped and leave
            // m_lastLocalPosition untouched, so the next move spans from the last good point.
            if (!intersection.IsValid())
                return;

            Vector3 newLocalPos = screenTransform.InverseTransformPoint(intersection);
            ExecuteMovement(newLocalPos);
        }

        public void CheckForUpdateTactile()
        {
            // For 0.25 s after a drag starts, nothing here moves the target or ends the drag.
            if (Time.realtimeSinceStartupAsDouble - m_timeOfFirstInteraction < 0.25d)
                return;
            bool isMouseWheelClicked = InputManager.Instance.GetMouseButton(2);
            bool isMouseLClicked = InputManager.Instance.GetMouseButton(0);
            if (m_firstTactileInteractionDone && m_handInUse)
            {
                // VR pinch or desktop middle button: the drag continues while it is held and ends
                // once released.
                if (isMouseWheelClicked || VSPlayer.Instance.IsVRMode())
                {
                    if (VSPlayer.Instance.IsVRMode() ? m_handInUse.GetBestGrabbingType(GrabTypes.Pinch) == GrabTypes.Pinch : InputManager.Instance.GetMouseButton(2))
                        ExecuteTactile();
                    else
                        ExitTactile();
                }
                // Need to exit desktop interaction under certain conditions
                else
                {
                    // Desktop left-button drag: releasing the button ends it, holding it moves the
                    // target.
                    if (!m_isVr && InputManager.Instance.GetMouseButtonUp(0))
                    {
                        m_isLeftClicking = false;
                        ExitTactile();
                        return;
                    }

                    if (!m_isVr && isMouseLClicked && InputManager.Instance.GetMouseButton(0) && m_isLeftClicking)
                    {
                        ExecuteTactile();
                    }
                }
            }
        }

        public void ExecuteTactile()
        {
            Transform screenTransform = transform;
            Vector3 handPos = m_handInUse.transform.position;
            // The hand is projected onto the screen plane along the ray from the camera through
            // the hand, so the contact point is where the hand appears over the screen from the
            // player's eye.
            Vector3 intersection = MathematicsUtils.IntersectionLinePlane(handPos, handPos - VSPlayer.Instance.GetCurrentCameraTransform().position, screenTransform.forward, screenTransform.position);
            Vector3 newLocalPos = screenTransform.InverseTransformPoint(intersection);

            ExecuteMovement(newLocalPos);
        }

        public void ExitTactile()
        {
            // Does nothing when no tactile drag is active, which lets Update call it every frame
            // on the desktop.
            if (!m_firstTactileInteractionDone)
                return;

            if (m_handInUse)
            {
                VSHand vsHand = (VSHand)m_handInUse;
                if (vsHand)
                    vsHand.AllowRaycastForUi = true;
                m_handInUse = null;
            }

            InputManager.ProcessMouseMoveInput(true);
            // If the hover ended during the drag, OnHandHoverEnd left mouse-move off, so it is
            // restored here; while still hovering it stays off until the hover ends.
            if (m_hoverEndedDuringDrag)
                InputManager.ActivateMouseMoveInput(true);
            m_hoverEndedDuringDrag = false;
            m_firstTactileInteractionDone = false;
        }


        /// <summary>
        /// Method used both by raycast and tactile interaction
        /// </summary>
        protected virtual void ExecuteMovement(Vector3 newLocalPos)
        {
            VSHand vsHand = (VSHand)m_handInUse;
            if (vsHand)
                vsHand.AllowRaycastForUi = false;
            // Only x and y of the local move are used: going from (0.1, 0.2, 0) to (0.15, 0.18,
            // 0.01) gives (0.05, -0.02).
            Vector3 move = newLocalPos - m_lastLocalPosition;
            Vector2 move2D = new Vector2(move.x, move.y);
            // The last point is updated before the size check, so a rejected jump of more than 1
            // local unit is not applied again on the next frame.
            m_lastLocalPosition = newLocalPos;


            /// Vérifie la vitesse du mouvement, si c'est trop rapide on annule (ça permet d'éviter les mouvements foireux quand le raycast rate)
            if (move2D.magnitude > 1 && !VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            MoveTarget(move2D);
        }


        //Méthode de déplacement
        protected virtual void MoveTarget(Vector3 move)
        {
            // The move is added 1:1 to the anchored position, keeping its z.
            if (m_rectTransformTarget)
            {
                float mul = 1;
                Vector2 pos = move * mul;
                m_rectTransformTarget.anchoredPosition3D += new Vector3(pos.x, pos.y, 0);
            }
        }

        /// <summary>
        /// On a pinch starting over the hovered screen, waits 0.2 s and starts a pointing drag from
        /// the ray's hit point only if the pinch is still held and no pointing drag is active.
        /// </summary>
        private IEnumerator OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct raycastStruct)
        {
            if (!raycastStruct.hand)
                yield break;

            if (raycastStruct.hand.GetGrabStarting(GrabTypes.Pinch) == GrabTypes.Pinch)
            {
                yield return new WaitForSeconds(0.2f);

                if (raycastStruct.hand.GetBestGrabbingType(GrabTypes.Pinch) != GrabTypes.Pinch)
                    yield break;

                if (!m_firstRaycastInteractionDone)
                {
                    InitializeFirstInteraction(raycastStruct.hand, raycastStruct.e.hitPoint);
                    m_firstRaycastInteractionDone = true;
                    m_localDirVector = ((VSHand)raycastStruct.hand).ActiveRaycastForUI.RayDirection;
                }
            }
        }

        #endregion
    }
}
