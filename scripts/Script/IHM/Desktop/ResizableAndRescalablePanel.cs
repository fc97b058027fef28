/*
 * Adds to ResizablePanel a resize anchor that changes the panel's rect size instead of its scale.
 * OnDragBegin records the starting size and the anchor-to-centre screen distance. OnDrag and
 * LateUpdate turn the current mouse-to-centre distance into a proportional target size. LateUpdate
 * then lerps toward that size, never going below the size captured in Start, and shifts the
 * anchored position by half of the scaled size change. Drags on any other object fall through to
 * the base class.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Script.IHM.Desktop
{
    public class ResizableAndRescalablePanel : ResizablePanel
    {
        [SerializeField] protected GameObject m_resizeAnchor;
        protected Vector2 m_currentDistVectorFromMouseToCenter;
        protected Vector2 m_beginDistVectorFromMouseToCenter;
        protected Vector2 m_beginValueVector;
        protected Vector2 m_targetSize;
        protected bool m_sizeChanged;

        /// <summary>
        /// Rect size at Start; resizing can never make the panel smaller than this on either axis.
        /// </summary>
        protected Vector2 m_minSize;

        #region MonoBehaviours

        protected override void Start()
        {
            base.Start();
            m_minSize = m_rectTransform.rect.size;
        }

        /// <inheritdoc/>
        protected override void LateUpdate()
        {
            if (!m_isDrag)
                return;
            // While resizing, the method returns before base.LateUpdate, so scale and anchor
            // smoothing do not run in the same frame.
            if (m_sizeChanged)
            {
                float smoothTime = m_coefficient * Time.deltaTime;
                var currentSize = m_rectTransform.rect.size;
                var targetSize = Vector2.Lerp(currentSize, m_targetSize, smoothTime);
                var actualSize = new Vector2(Mathf.Max(targetSize.x, m_minSize.x), Mathf.Max(targetSize.y, m_minSize.y));
                m_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, actualSize.x);
                m_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, actualSize.y);
                // Rebuilds the target per axis for the position shift. A lerped value below the
                // minimum becomes the minimum if the current size is still above it; otherwise the
                // current size is kept, giving zero shift. Example: minimum width 200, current
                // 210, lerped 190 gives 200, a change of -10.
                bool bTX = targetSize.x >= m_minSize.x;
                bool bTY = targetSize.y >= m_minSize.y;
                bool cX = currentSize.x > m_minSize.x;
                bool cY = currentSize.y > m_minSize.y;
                targetSize = new Vector2(bTX ? targetSize.x : cX ? m_minSize.x : currentSize.x,
                    bTY ? targetSize.y : cY ? m_minSize.y : currentSize.y);
                var sizeDelta = targetSize - currentSize;
                var scale = transform.localScale;
                // The change is multiplied by local scale with the y sign flipped. Half of it
                // moves the panel and is added to m_currentAnchorDisplacement, so a later base
                // rescale keeps the offset. Example: width grows by 20 at scale 1, so x shifts by
                // 10.
                sizeDelta.Scale(new Vector2(scale.x, -scale.y));
                var shift = sizeDelta * 0.5f;
                m_rectTransform.anchoredPosition += shift;
                m_currentAnchorDisplacement += shift;
                var cam = VSPlayer.Instance.GetDesktopOverlayCamera();
                var mousePos = InputManager.Instance.MousePosition;
                // Recomputed every frame because the panel's centre moves as it resizes, so the
                // target keeps tracking the mouse even without a new drag event.
                CalculateNewSizeAccordingToAnchorPos(cam, mousePos);
                return;
            }

            base.LateUpdate();
        }

        /// <inheritdoc/>
        public override void OnDrag(BaseEventData eventData)
        {
            if (eventData.selectedObject == m_resizeAnchor)
            {
                var cam = VSPlayer.Instance.GetDesktopOverlayCamera();
                var mousePos = InputManager.Instance.MousePosition;
                CalculateNewSizeAccordingToAnchorPos(cam, mousePos);
                return;
            }

            base.OnDrag(eventData);
        }

        /// <inheritdoc/>
        public override void OnDragBegin(BaseEventData eventData)
        {
            if (eventData.selectedObject == m_resizeAnchor)
            {
                CursorDesktopBehavior.DesktopCursor.SetInteractableCursorAndLock();
                VSPlayer.Instance.GetDesktopToolbar().BeginToolPanelHovering();
                var overlayCam = VSPlayer.Instance.GetDesktopOverlayCamera();
                Vector3 screenPosAnchor = overlayCam.WorldToScreenPoint(m_resizeAnchor.transform.position);
                Vector3 screenPosCenter = overlayCam.WorldToScreenPoint(transform.position);
                // Starting distance is measured from the anchor's screen position, not the mouse,
                // as absolute values on each axis.
                m_currentDistVectorFromMouseToCenter =
                    new Vector2(Mathf.Abs(screenPosAnchor.x - screenPosCenter.x),
                        Mathf.Abs(screenPosAnchor.y - screenPosCenter.y));
                m_beginValueVector = m_rectTransform.rect.size;
                m_beginDistVectorFromMouseToCenter = m_currentDistVectorFromMouseToCenter;
                // The base OnDragBegin is not called here, so this branch sets the cursor lock,
                // toolbar hover and drag flags itself.
                m_sizeChanged = true;
                m_isDrag = true;
                m_needToRelease = true;
                return;
            }
            base.OnDragBegin(eventData);
        }

        /// <inheritdoc/>
        public override void OnDragEnd(BaseEventData eventData)
        {
            base.OnDragEnd(eventData);
            // The base clears the drag flags and releases cursor and hover; the size flag is
            // cleared after it.
            m_sizeChanged = false;
        }

        #endregion

        protected virtual void CalculateNewSizeAccordingToAnchorPos(Camera cam, Vector3 mousePos)
        {
            Vector3 screenCenterPanel = cam.WorldToScreenPoint(transform.position);
            m_currentDistVectorFromMouseToCenter = mousePos - screenCenterPanel;
            // Begin size (300,200) and begin distance (150,100), with the mouse 180 right of and
            // 120 below centre (current distance (180,-120)), give (300*180/150, -200*-120/100) =
            // (360,240); y is negated so a negative screen offset yields a positive height.
            Vector2 value = new Vector2(
                m_beginValueVector.x * m_currentDistVectorFromMouseToCenter.x /
                m_beginDistVectorFromMouseToCenter.x,
                -m_beginValueVector.y * m_currentDistVectorFromMouseToCenter.y / m_beginDistVectorFromMouseToCenter.y);

            // Assurez-vous que les valeurs calculées sont finies
            if (!float.IsFinite(value.x) || !float.IsFinite(value.y))
            {
                // Si les valeurs ne sont pas finies, utilisez les dernières valeurs valides
                return;
            }

            // Mettez à jour les valeurs si elles sont finies
            m_targetSize = value;
        }
    }
}
