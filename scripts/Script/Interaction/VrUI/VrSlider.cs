/*
 * Lets a UI Slider be driven by a VR linear drive, either by grabbing the handle or by pinching
 * after a raycast click. Each frame while no hand is attached, the 0..1 linearMapping is pulled
 * from the slider's value. While dragging, the mapping is pushed back into the slider's min..max
 * range. A click stores the hand and sets m_isClicked, and Update then moves m_target to where
 * that hand's ray meets the slider's plane until the pinch is released.
 */
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using VS.Interaction;
using Script.Util;
using Script.Util.VsMathematics;

namespace Script.Interaction.VrUI
{
    public class VrSlider : VSLinearDrive
    {
        [SerializeField]
        protected Slider m_slider;
        [SerializeField]
        protected bool m_isRaycastable;
        [SerializeField]
        protected Transform m_target;
        /// <summary>
        /// Set by a raycast click and cleared when the grab ends or on unselect; together with
        /// m_selectedHand it turns on ray pointing in Update.
        /// </summary>
        private bool m_isClicked = false;
        private Hand m_selectedHand;

        protected override void Start()
        {
            base.Start();
            CheckForTargetOnStart();
            // Navigation.Mode.None stops keyboard or gamepad UI navigation from moving the slider.
            DisableNavigation();
        }

        protected virtual void CheckForTargetOnStart()
        {
            if (!m_slider)
            {
                Debug.LogError("VrSlider needs a slider.");
                Destroy(this);
            }
        }

        protected override void Update()
        {
            base.Update();
            // Order matters: the base drive runs first, then the mapping syncs from the slider,
            // then ray pointing runs and may overwrite both in the same frame.
            CalculateLinearMappingBasedOnTarget();
            CheckForUpdatePointing();
        }

        protected virtual void DisableNavigation()
        {
            Navigation newNavigation = m_slider.navigation;
            newNavigation.mode = Navigation.Mode.None;
            m_slider.navigation = newNavigation;
        }

        private void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct handRaycast)
        {
            if (!m_isRaycastable)
                return;

            if (m_isClicked)
            {
                // The ray drag ends on the frame the hand reports the m_desiredGrabType grab
                // ending.
                if (handRaycast.hand.GetGrabEnding(m_desiredGrabType) == m_desiredGrabType)
                {
                    m_isClicked = false;
                    return;
                }

                m_target.position = handRaycast.e.hitPoint;
                UpdateLinearMapping(m_target.position);
                ApplyLinearMappingChange();
            }
        }

        protected virtual void CalculateLinearMappingBasedOnTarget()
        {
            if (!interactable.attachedToHand)
            {
                // Example: min 0, max 10 and value 2.5 give 0.25. This needs maxValue to differ
                // from minValue.
                linearMapping.value = (m_slider.value - m_slider.minValue) / (m_slider.maxValue - m_slider.minValue);
            }
        }

        protected void CheckForUpdatePointing()
        {
            if (m_isClicked && m_selectedHand)
            {
                // While the pinch is held, the pointing continues; any other result ends it and
                // calls RepositionGameObject.
                if (m_selectedHand.GetBestGrabbingType(GrabTypes.Pinch) == GrabTypes.Pinch)
                {
                    var slidingPlane = transform;
                    // The hand ray is intersected with the plane through this transform, facing
                    // its forward axis. An invalid result skips only this frame and keeps the
                    // drag.
                    var hitPos = MathematicsUtils.IntersectionHandRaycastPlane((VSHand)m_selectedHand, slidingPlane.forward, slidingPlane.position);
                    if (!ExtendingVector3.IsValid(hitPos))
                        return;

                    m_target.position = hitPos;
                    UpdateLinearMapping(m_target.position);
                    ApplyLinearMappingChange();
                }
                else
                {
                    m_isClicked = false;
                    RepositionGameObject();
                }
            }
        }

        protected virtual void ApplyLinearMappingChange()
        {
            // Inverse of the read above: mapping 0.25 with min 0 and max 10 gives 2.5.
            m_slider.value = m_slider.minValue + linearMapping.value * (m_slider.maxValue - m_slider.minValue);
        }

        protected void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct handRaycast)
        {
            m_isClicked = true;
            PositionScrollBar(transform.position);
            m_selectedHand = handRaycast.hand;
        }

        protected void OnHandHoverBegin(Hand hand)
        {
            ChangeGraphicsOnBeginHover();
        }

        protected void OnHandHoverEnd(Hand hand)
        {
            ChangeGraphicsOnEndHover();
        }

        protected virtual void ChangeGraphicsOnBeginHover()
        {
            m_slider.targetGraphic.color = m_slider.colors.highlightedColor;
        }

        protected virtual void ChangeGraphicsOnEndHover()
        {
            m_slider.targetGraphic.color = m_slider.colors.normalColor;
        }

        protected override void HandAttachedUpdate(Hand hand)
        {
            base.HandAttachedUpdate(hand);
            ApplyLinearMappingChange();
        }

        protected void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct handRaycast)
        {
            ChangeGraphicsOnBeginHover();
        }

        protected void OnRaycastHoverEnd()
        {
            ChangeGraphicsOnEndHover();
        }

        protected void OnRaycastUnselect()
        {
            // Clearing this stops pointing in CheckForUpdatePointing, even while the pinch is
            // still held.
            m_isClicked = false;
        }
    }
}
