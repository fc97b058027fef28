/*
 * Drives a UI Scrollbar from a VR linear drive. Dragging the handle by hand, or by a camera ray
 * through the ICameraRaycastable callbacks, changes linearMapping.value, which
 * ApplyLinearMappingChange copies into the scrollbar. When a ScrollRect is set, its value-changed
 * event resizes the handle's BoxCollider to the handle rect whenever the content size changes. If
 * enabled, the same event also re-places the drive's start and end points, and Update runs the
 * first such pass once. Unlike the base slider, the mapping is never read back from the scrollbar
 * each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Script.Util;
using Script.Util.VsMathematics;

namespace Script.Interaction.VrUI
{
    public class VrScrollBar : VrSlider, Interfaces.ICameraRaycastable
    {
        [SerializeField]
        private Scrollbar m_scrollbar;

        [SerializeField]
        private ScrollRect m_scrollRect;
        /// <summary>
        /// When true, a content resize moves startPosition and endPosition symmetrically around
        /// this object to span the scroll view minus the handle length.
        /// </summary>
        public bool AutoDefineStartAndEndPositionBasedOnHandleRect = false;

        public bool IsSrollbarHorizontal = false;

        /// <summary>
        /// Content sizeDelta at the last layout pass; both layout methods return early while it is
        /// unchanged, so a content still at zero size skips the pass until it grows.
        /// </summary>
        private Vector2 m_previousSizeDelta = Vector2.zero;
        private RectTransform m_handleRectTr;
        private RectTransform m_scrollBarRectTr;
        private RectTransform m_scrollViewRectTr;
        private BoxCollider m_handleCollider;
        /// <summary>
        /// Set after the first layout pass from Update; stays false while no ScrollRect is set, so
        /// Update keeps retrying.
        /// </summary>
        private bool m_isInitialized = false;
        protected override void Start()
        {
            //Necessary to disable it, encounter a bug where the target is placed at the origin, rather than on the handle that needs to be dragged
            bool oldRepositionSetting = repositionGameObject;
            repositionGameObject = false;

            base.Start();
            m_handleRectTr = linearMapping.GetComponent<RectTransform>();
            m_scrollBarRectTr = m_scrollbar.GetComponent<RectTransform>();
            
            if (m_scrollRect)
            {
                m_scrollViewRectTr = m_scrollRect.GetComponent<RectTransform>();
                m_handleCollider = linearMapping.GetComponent<BoxCollider>();
                m_scrollRect.onValueChanged.AddListener(RecalculateGraphics);
            }

            if (m_isRaycastable)
            {
                // The raycast target starts as a child at this object's origin with an identity
                // rotation and unit scale; ray dragging moves it to the hit point.
                m_target = new GameObject("ScrollbarRaycastTarget").transform;
                m_target.parent = transform;
                m_target.localScale = Vector3.one;
                m_target.localPosition = Vector3.zero;
                m_target.localRotation = Quaternion.identity;
            }

            repositionGameObject = oldRepositionSetting;

            // Starting handle value: 0 for a horizontal bar, 1 for a vertical one. Nothing in this
            // class reads it back from the scrollbar afterwards.
            linearMapping.value = IsSrollbarHorizontal ? 0 : 1;
        }

        protected override void Update()
        {
            // The first layout pass waits for Update, after Start has cached the RectTransforms
            // and the handle collider.
            if (!m_isInitialized)
                InitializeGraphics();
            base.Update();
        }

        private void InitializeGraphics()
        {
            if (m_scrollRect)
            {
                RecalculateGraphics(Vector2.zero);
                m_isInitialized = true;
            }       
        }

        /// <summary>
        /// Replaces the base check because this class works on m_scrollbar, not on the base
        /// m_slider.
        /// </summary>
        protected override void CheckForTargetOnStart()
        {
            if (!m_scrollbar)
            {
                Debug.LogError("VrScrollBar needs a scrollbar.");
                Destroy(this);
            }
        }

        protected override void DisableNavigation()
        {
            Navigation newNavigation = m_scrollbar.navigation;
            newNavigation.mode = Navigation.Mode.None;
            m_scrollbar.navigation = newNavigation;
        }

        public void PlaceStartAndEndPositionAutomaticallyAccordingToHandleRect(Vector2 value)
        {
            if (m_scrollRect)
            {
                if (m_previousSizeDelta == m_scrollRect.content.sizeDelta)
                    return;
            }

            m_previousSizeDelta = m_scrollRect.content.sizeDelta;
            if (!m_handleRectTr || !m_scrollBarRectTr)
            {
                Debug.LogError("VrScrollBar :: No RectTransform found on Handle or on ScrollBar.");
                return;
            }

            if (IsSrollbarHorizontal)
            {
                // Example: a view 400 wide, a handle 50 wide and scrollbar offsets of 0 give (400
                // - 50) * 0.5 = 175, so the ends sit at x = -175 and x = +175.
                var offset = ((m_scrollViewRectTr.rect.width - m_handleRectTr.rect.width) + m_scrollBarRectTr.offsetMax.x - m_scrollBarRectTr.offsetMin.x) * 0.5f * Vector3.right;

                startPosition.localPosition = -offset;
                endPosition.localPosition = offset;
            }
            else
            {
                var offset = ((m_scrollViewRectTr.rect.height - m_handleRectTr.rect.height) + m_scrollBarRectTr.offsetMax.y - m_scrollBarRectTr.offsetMin.y) * 0.5f * Vector3.up;

                startPosition.localPosition = -offset;
                endPosition.localPosition = offset;
            }

        }

        /// <summary>
        /// Empty on purpose: the base version overwrites linearMapping from the slider value while
        /// no hand is attached, which this class does not do for the scrollbar.
        /// </summary>
        protected override void CalculateLinearMappingBasedOnTarget()
        {
        }

        protected override void ApplyLinearMappingChange()
        {
            // Scrollbar.value already runs from 0 to 1, like linearMapping.value, so it is copied
            // with no rescaling.
            m_scrollbar.value = linearMapping.value;
        }

        protected override void HandAttachedUpdate(Hand hand)
        {
            // Skips the frame while either end point has a position that ExtendingVector3.IsValid
            // rejects, before handing it to the base drive.
            if (!ExtendingVector3.IsValid(startPosition.position) || !ExtendingVector3.IsValid(endPosition.position))
                return;
            base.HandAttachedUpdate(hand);
        }

        private void OnDestroy()
        {
            if (m_scrollRect && AutoDefineStartAndEndPositionBasedOnHandleRect)
                m_scrollRect.onValueChanged.RemoveListener(RecalculateGraphics);
        }

        protected override void ChangeGraphicsOnBeginHover()
        {
            m_scrollbar.targetGraphic.color = m_scrollbar.colors.highlightedColor;
        }

        protected override void ChangeGraphicsOnEndHover()
        {
            m_scrollbar.targetGraphic.color = m_scrollbar.colors.normalColor;
        }

        protected override void OnAttachedToHand(Hand hand)
        {
            base.OnAttachedToHand(hand);
            // Zeroing initialMappingOffset makes the mapping follow the hand's projected position,
            // with no offset kept from the grab point.
            initialMappingOffset = 0;
            PositionScrollBar(transform.position);
        }

        /// <summary>
        /// Subscribed to ScrollRect.onValueChanged, so it runs on every scroll. The argument is the
        /// scroll position, not a size, and the method returns at once unless the content's
        /// sizeDelta has changed.
        /// </summary>
        private void RecalculateGraphics(Vector2 newRectSize)
        {
            if (m_scrollRect)
            {
                if (m_previousSizeDelta == m_scrollRect.content.sizeDelta)
                    return;
            }
            if (!m_handleCollider)
            {
                Debug.LogError("[VrScrollBar] No BoxCollider found on the handle : " + linearMapping.gameObject.name);
                return;
            }

            // Only x and y are copied, so the collider keeps its depth. The rect size and the
            // collider size are both local to the handle object.
            var handleCollider = m_handleCollider.size;
            var handleRectTrSize = m_handleRectTr.rect.size;
            handleCollider.x = handleRectTrSize.x;
            handleCollider.y = handleRectTrSize.y;
            m_handleCollider.size = handleCollider;

            if (AutoDefineStartAndEndPositionBasedOnHandleRect)
                PlaceStartAndEndPositionAutomaticallyAccordingToHandleRect(newRectSize);

            // Stored after the auto-placement, so that call still sees the size as changed.
            m_previousSizeDelta = m_scrollRect.content.sizeDelta;
        }

        public void OnCameraRaycasterHoverClick(Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr)
        {
            OnRaycastHoverClick(rayStr);
        }

        public void OnCameraRaycasterHandHoverBegin(Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr)
        {
            OnHandHoverBegin(rayStr.hand);
        }

        public void OnCameraRaycasterHandHoverUpdate(Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr)
        {

        }

        public void OnCameraRaycasterHandHoverEnd(Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr)
        {
            OnHandHoverEnd(rayStr.hand);
        }

        public void OnCameraRaycasterHoverDragging(Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr)
        {
            // Ray dragging reuses the hand-attached path, including the end-point validity check
            // above.
            HandAttachedUpdate(rayStr.hand);
        }

        public void OnCameraRaycasterDragEnd(Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr)
        {

        }

        public void OnCameraRaycasterUnblockDropdown() { }
    }
}
