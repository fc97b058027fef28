/*
 * Lets a screen-space panel be rescaled by dragging a width or height bar, and moved by dragging
 * an anchor point, with both smoothed in LateUpdate. OnDragBegin records the starting scale and
 * bar-to-centre screen distance. OnDrag and LateUpdate compute a target scale proportional to the
 * current mouse distance, along with a target anchored position. LateUpdate lerps toward these and
 * counter-scales the bars. Drag and hover handlers toggle the desktop cursor lock, toolbar hover
 * and mouse-move input, and OnEnable recenters panels whose position is NaN or whose anchor lies
 * off screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Script.IHM.Desktop
{
    public class ResizablePanel : MonoBehaviour
    {
        /// <summary>
        /// Each frame covers coefficient*deltaTime of the remaining gap, for example 5*0.016 =
        /// 0.08; Lerp clamps this to 1, so at very low frame rates the panel snaps.
        /// </summary>
        [SerializeField] protected float m_coefficient = 5f;

        [SerializeField] protected GameObject m_widthBar;

        [SerializeField] protected GameObject m_heightBar;

        [SerializeField] protected GameObject m_anchorPoint;

        [SerializeField] protected Canvas m_parentCanvas;

        [SerializeField] protected Image m_miniature;

        protected float m_initialHeight;

        protected float m_initialWidth;

        protected RectTransform m_rectTransform;

        /// <summary>
        /// Screen distance from the grabbed bar to the panel centre at drag begin; it is the
        /// divisor of the scale ratio.
        /// </summary>
        float m_beginDistFromMouseToCenter;

        float m_currentDistFromMouseToCenter;

        /// <summary>
        /// Panel x scale at drag begin; scale is uniform, so both bars use it.
        /// </summary>
        float m_beginValue;

        protected bool m_isDrag;

        /// <summary>
        /// True when the pointer is outside the panel during a drag; OnDragEnd ends toolbar
        /// hovering only in that case, so hovering stays active if the drag ends over the panel.
        /// </summary>
        protected bool m_needToRelease;

        bool m_scaleChanged;

        /// <summary> The display the panel was sent to, as the screen dropdown numbers it (from 0). </summary>
        private int m_idCurrentDisplay;

        public void SetIdCurrentDisplay(int id) => m_idCurrentDisplay = id;

        public int GetUnCorrectedIdCurrentDisplay() => m_idCurrentDisplay;

        /// <summary> The display's id: in PowerWall mode the displays are numbered from 1. </summary>
        public int GetIdCurrentDisplay() => InputManager.IsPowerWallModeStartedOnce() ? m_idCurrentDisplay + 1 : m_idCurrentDisplay;

        /// <summary> A panel left outside the screen after a display change comes back to its centre. </summary>
        public void RecenterPositionIfOutsideOfScreen()
        {
            Vector3 position = transform.position;
            // Treats the world position as screen pixels; for example, x = -5 moves the panel to
            // the screen centre while keeping its z.
            if (position.x < 0 || position.y < 0 || position.x > Screen.width || position.y > Screen.height)
                transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, position.z);
        }

        bool m_anchorChanged;

        /// <summary>
        /// Accumulated movement from anchor drags (and subclass resize shifts); it is added to the
        /// scaled initial position, so a later rescale does not undo the move.
        /// </summary>
        protected Vector2 m_currentAnchorDisplacement = Vector2.zero;

        protected Vector2 m_initialPosition = Vector2.zero;
        protected Vector3 m_initialScale = Vector3.zero;

        Vector2 m_targetedAnchoredPos;

        float m_targetedScale;

        /// <summary>
        /// Set in OnDrag and read by the rescale calculation to choose which axis the mouse
        /// distance is measured on.
        /// </summary>
        protected GameObject m_selectedObject;

        #region MonoBehaviours

        protected virtual void Start()
        {
            CaptureInitialState();
        }

        protected virtual void LateUpdate()
        {
            if (!m_isDrag)
                return;
            if (m_scaleChanged)
            {
                Vector3 tempScale = Vector3.one;
                float smoothTime = m_coefficient * Time.deltaTime;
                var targetedScale = Mathf.Lerp(m_rectTransform.localScale.x, m_targetedScale, smoothTime);
                m_rectTransform.localScale = tempScale * targetedScale;
                m_rectTransform.anchoredPosition = Vector2.Lerp(m_rectTransform.anchoredPosition, m_targetedAnchoredPos, smoothTime);
                // Counter-scales the bars so they keep their size on screen; at scale 2 the width
                // bar gets x 0.5 and the height bar gets y 0.5.
                tempScale.x = 1f / targetedScale;
                m_widthBar.transform.localScale = tempScale;
                tempScale.x = 1f;
                tempScale.y = 1f / targetedScale;
                m_heightBar.transform.localScale = tempScale;
                var cam = VSPlayer.Instance.GetDesktopOverlayCamera();
                var mousePos = InputManager.Instance.MousePosition;
                // Recomputed each frame because the panel centre moves as it rescales, so the
                // target keeps following a still mouse.
                CalculateNewScaleAndAnchoredPosWhenRescalingPanel(cam, mousePos);
            }

            if (m_anchorChanged)
            {
                float smoothTime = m_coefficient * Time.deltaTime;
                Vector2 targetPos = Vector2.Lerp(m_rectTransform.anchoredPosition, m_targetedAnchoredPos, smoothTime);
                // A NaN lerp result skips the frame and leaves the panel where it is.
                if (float.IsNaN(targetPos.x) || float.IsNaN(targetPos.y))
                {
                    return;
                }
                Vector2 targetPosShift = targetPos - m_rectTransform.anchoredPosition;
                m_rectTransform.anchoredPosition = targetPos;
                // Adding the applied shift keeps rescaling consistent with where the anchor has
                // moved the panel.
                m_currentAnchorDisplacement += targetPosShift;
                var cam = VSPlayer.Instance.GetDesktopOverlayCamera();
                var mousePos = InputManager.Instance.MousePosition;

                CalculateNewAnchoredPosWhenMovingAnchor(cam, mousePos);
            }
        }
        #endregion


        public virtual void OnDrag(BaseEventData eventData)
        {
            m_selectedObject = eventData.selectedObject;
            var overlayCam = VSPlayer.Instance.GetDesktopOverlayCamera();
            var mousePos = InputManager.Instance.MousePosition;

            if (eventData.selectedObject == m_anchorPoint)
            {
                CalculateNewAnchoredPosWhenMovingAnchor(overlayCam, mousePos);
                return;
            }

            // Any selection other than the anchor takes the rescale path; if it is neither bar,
            // the previous mouse distance is reused.
            CalculateNewScaleAndAnchoredPosWhenRescalingPanel(overlayCam, mousePos);
        }

        protected virtual void CalculateNewAnchoredPosWhenMovingAnchor(Camera overlayCam, Vector3 mousePos)
        {
            // Z is zeroed so only the screen x and y offset counts, with one pixel treated as one
            // anchored-position unit; with the anchor at (100,100) and the mouse at (130,90), the
            // target is the current anchored position plus (30,-10).
            mousePos.z = 0;
            Vector3 screenCenterObject = overlayCam.WorldToScreenPoint(m_anchorPoint.transform.position);
            screenCenterObject.z = 0;
            var tempDistFromCenter = (Vector2)(mousePos - screenCenterObject);
            m_targetedAnchoredPos = m_rectTransform.anchoredPosition + tempDistFromCenter;
        }

        protected virtual void CalculateNewScaleAndAnchoredPosWhenRescalingPanel(Camera overlayCam,
            Vector3 currentMousePos)
        {
            var screenCenterObject = overlayCam.WorldToScreenPoint(transform.position);

            if (m_selectedObject == m_widthBar)
                m_currentDistFromMouseToCenter = Mathf.Abs(currentMousePos.x - screenCenterObject.x);
            else if (m_selectedObject == m_heightBar)
                m_currentDistFromMouseToCenter = Mathf.Abs(currentMousePos.y - screenCenterObject.y);

            // Begin scale 1, begin distance 200 and current distance 300 give 1.5; 0 over 0 gives
            // NaN, which is dropped so the previous targets stay.
            var val = m_beginValue * m_currentDistFromMouseToCenter / m_beginDistFromMouseToCenter;
            if (float.IsNaN(val))
            {
                return;
            }

            // The position scales with the panel; an initial (40,-20) at scale 1.5 becomes
            // (60,-30) plus the accumulated displacement.
            var pos = new Vector2(m_initialWidth * val, m_initialHeight * val) + m_currentAnchorDisplacement;
            m_targetedScale = val;
            m_targetedAnchoredPos = pos;
        }

        public virtual void OnDragBegin(BaseEventData eventData)
        {
            // Resetting the target to the current position stops an anchor drag from jumping
            // before its first OnDrag.
            m_targetedAnchoredPos = m_rectTransform.anchoredPosition;
            CursorDesktopBehavior.DesktopCursor.SetInteractableCursorAndLock();
            VSPlayer.Instance.GetDesktopToolbar().BeginToolPanelHovering();

            if (eventData.selectedObject == m_widthBar)
            {
                var overlayCam = VSPlayer.Instance.GetDesktopOverlayCamera();
                Vector3 screenPosBar = overlayCam.WorldToScreenPoint(m_widthBar.transform.position);
                Vector3 screenPosCenter = overlayCam.WorldToScreenPoint(transform.position);
                m_currentDistFromMouseToCenter = Mathf.Abs(screenPosBar.x - screenPosCenter.x);
                m_beginValue = m_rectTransform.localScale.x;
                m_beginDistFromMouseToCenter = m_currentDistFromMouseToCenter;
                m_scaleChanged = true;
            }
            else if (eventData.selectedObject == m_heightBar)
            {
                var overlayCam = VSPlayer.Instance.GetDesktopOverlayCamera();
                Vector3 screenPosBar = overlayCam.WorldToScreenPoint(m_heightBar.transform.position);
                Vector3 screenPosCenter = overlayCam.WorldToScreenPoint(transform.position);
                m_currentDistFromMouseToCenter = Mathf.Abs(screenPosBar.y - screenPosCenter.y);
                m_beginValue = m_rectTransform.localScale.x;
                m_beginDistFromMouseToCenter = m_currentDistFromMouseToCenter;
                m_scaleChanged = true;
            }
            else if (eventData.selectedObject == m_anchorPoint)
            {
                m_anchorChanged = true;
            }

            // Set for any selected object; when neither flag is set, LateUpdate does nothing.
            m_isDrag = true;
            m_needToRelease = true;
        }

        public virtual void OnDragEnd(BaseEventData eventData)
        {
            m_isDrag = false;
            m_scaleChanged = false;
            m_anchorChanged = false;
            if (m_needToRelease)
                VSPlayer.Instance.GetDesktopToolbar().EndToolPanelHovering();
            CursorDesktopBehavior.DesktopCursor.ResetCursorToNormalAndUnlock();
        }

        public virtual void OnPointerEnter(BaseEventData eventData)
        {
            // Entering during a drag only cancels the pending release; the cursor stays as the
            // drag set it.
            if (m_isDrag)
            {
                m_needToRelease = false;
                return;
            }

            CursorDesktopBehavior.DesktopCursor.SetInteractableCursorAndLock();
        }

        public virtual void OnPointerExit(BaseEventData eventData)
        {
            if (m_isDrag)
            {
                m_needToRelease = true;
                return;
            }

            CursorDesktopBehavior.DesktopCursor.ResetCursorToNormalAndUnlock();
        }

        protected virtual void OnEnable()
        {
            // OnEnable runs before Start the first time, so the initial state is captured here
            // when the RectTransform is not yet cached.
            if (m_rectTransform == null)
                CaptureInitialState();
            var pos = transform.position;
            var cam = VSPlayer.Instance.GetDesktopOverlayCamera();
            if (float.IsNaN(pos.x) || float.IsNaN(pos.y) || float.IsNaN(pos.z))
            {
                RecenterPos(cam);
                return;
            }

            var screenPosAnchor = cam.WorldToScreenPoint(m_anchorPoint.transform.position);
            // A 10-pixel margin applies, so an anchor at x = -10 stays and one at x = -11 triggers
            // recentering.
            float offsetPanel = 10f;
            var outScreenPos =
                (screenPosAnchor.x > Screen.width + offsetPanel || screenPosAnchor.x < 0f - offsetPanel ||
                 screenPosAnchor.y > Screen.height + offsetPanel || screenPosAnchor.y < 0f - offsetPanel);
            if (outScreenPos)
            {
                RecenterPos(cam);
            }
        }

        private void CaptureInitialState()
        {
            m_rectTransform = GetComponent<RectTransform>();
            // The initial width and height are the anchored position's x and y; rescaling
            // multiplies this initial position by the scale.
            Vector2 anchoredPosition = m_rectTransform.anchoredPosition;
            m_initialHeight = anchoredPosition.y;
            m_initialWidth = anchoredPosition.x;
            m_initialPosition = anchoredPosition;
            m_initialScale = m_rectTransform.localScale;
        }

        protected virtual void RecenterPos(Camera overlayCam)
        {
            // Restores the values captured in CaptureInitialState, clears the accumulated
            // displacement and resets the bars' counter-scale.
            m_rectTransform.anchoredPosition = m_initialPosition;
            m_rectTransform.localScale = m_initialScale;

            m_currentAnchorDisplacement = Vector2.zero;
            m_widthBar.transform.localScale = Vector3.one;
            m_heightBar.transform.localScale = Vector3.one;
        }

        public virtual void BeginHover(BaseEventData eventData)
        {
            if (m_isDrag)
            {
                m_needToRelease = false;
                return;
            }

            // Outside a drag, hovering marks the toolbar as hovered and turns off InputManager's
            // mouse-move input until EndHover.
            VSPlayer.Instance.GetDesktopToolbar().BeginToolPanelHovering();
            InputManager.ActivateMouseMoveInput(false);
        }

        public virtual void EndHover(BaseEventData eventData)
        {
            if (m_isDrag)
            {
                m_needToRelease = true;
                return;
            }

            VSPlayer.Instance.GetDesktopToolbar().EndToolPanelHovering();
            InputManager.ActivateMouseMoveInput(true);
        }

        protected virtual void OnDisable()
        {
            // Released unconditionally, so a panel hidden during a drag or hover does not leave
            // the cursor locked or mouse-move input off.
            VSPlayer.Instance.GetDesktopToolbar().EndToolPanelHovering();
            InputManager.ActivateMouseMoveInput(true);
            CursorDesktopBehavior.DesktopCursor.ResetCursorToNormalAndUnlock();
            m_isDrag = false;
            m_scaleChanged = false;
            m_anchorChanged = false;
        }

        public virtual void SetMiniature(Sprite sprite)
        {
            m_miniature.sprite = sprite;
        }
    }
}
