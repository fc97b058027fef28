/*
 * Resizes a tablet while a hand drags a corner anchor, growing the canvas rect and scaling the
 * tablet so the anchor stays where it is. OnDragBegin records the starting size and the anchor's
 * offset from the tablet center. OnDrag and each LateUpdate turn the hand's position into a target
 * size by proportion, and LateUpdate eases the rect toward it. The panel and the fixed-scale
 * transforms are divided by the same ratio that scales this transform, which keeps their content
 * from stretching.
 */
using System;
using UnityEngine;
using Sirenix.Utilities;

namespace Script.Interaction.SelectionSystem
{
    /// <summary>
    /// Class which can resize tablets from an anchor point, repecting the visual contrait of the tablet.
    /// </summary>
    public class ResizableVrTablet : MonoBehaviour
    {
        /// <summary>
        /// Choosing a size will lead to the UI object resizing according to this factor.
        /// </summary>
        [SerializeField]
        private float m_coefficient = 5;

        [SerializeField]
        private Canvas m_resizablePanel;

        [SerializeField]
        private ResizableVrAnchor m_resizeAnchor;

        /// <summary>
        /// To resize size according to the correct scale of the hand
        /// </summary>
        [SerializeField]
        private Transform[] m_otherTrWithFixScale;

        private RectTransform m_rectTransform;
        private Vector2 m_minSize;
        private Vector2 m_currentDistVectorFromMouseToCenter;
        private Vector2 m_beginDistVectorFromMouseToCenter;
        private Vector2 m_beginValueVector;
        private bool m_isDrag = false;

        /// <summary>
        /// True when the player has moved its hand to make the tablet bigger, and wants to apply its size.
        /// Becomes false as soon as the desired size is reached.
        /// </summary>
        private bool m_sizeChanged = false;
        private Vector2 m_targetSize;

        // Start is called before the first frame update
        protected void Start()
        {
            m_rectTransform = m_resizablePanel.GetComponent<RectTransform>();
            // The size at start is the floor, and the rect is never set below it.
            m_minSize = m_rectTransform.rect.size;
        }

        protected void LateUpdate()
        {
            if (!m_isDrag)
                return;

            if (m_sizeChanged)
            {
                // Lerp fraction per frame. With a coefficient of 5 and a frame of 0.02 s the rect
                // covers 10% of the remaining gap; a value of 1 or more snaps it to the target.
                float dt = m_coefficient * Time.deltaTime;
                Vector2 previousSize = m_rectTransform.rect.size;

                Vector2 currentSize = Vector2.Lerp(previousSize, m_targetSize, dt);
                // Anchor world position before rescaling, compared afterwards to shift the tablet
                // back.
                Vector3 worldAnchorPosition = m_resizeAnchor.transform.position;

                Vector2 newSize = new Vector2(Mathf.Max(currentSize.x, m_minSize.x), Mathf.Max(currentSize.y, m_minSize.y));
                m_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize.x);
                m_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize.y);

                // currentSize is rebuilt for the ratio. A lerped value under the minimum becomes
                // the minimum if the previous size was above it, and otherwise the previous size,
                // giving a ratio of 1. Example: with minimum 100, previous 102 and lerped 98 give
                // 100/102, while previous 100 and lerped 95 give 1.
                bool xCtrOfPosGreaterThanMinSize = currentSize.x >= m_minSize.x;
                bool yCtrOfPosGreaterThanMinSize = currentSize.y >= m_minSize.y;

                bool xGreaterThanMinSize = previousSize.x > m_minSize.x;
                bool yGreaterThanMinSize = previousSize.y > m_minSize.y;

                currentSize = new Vector2(
                    xCtrOfPosGreaterThanMinSize ? currentSize.x :
                        xGreaterThanMinSize ? m_minSize.x : previousSize.x,

                    yCtrOfPosGreaterThanMinSize ? currentSize.y :
                        yGreaterThanMinSize ? m_minSize.y : previousSize.y
                );

                // Example: previous 200 × 100 and current 220 × 100 give ratios 1.1 and 1. The
                // tablet widens by 10% while the panel's x scale is divided by 1.1.
                float reportX = currentSize.x / previousSize.x;
                float reportY = currentSize.y / previousSize.y;

                Vector3 scale;

                scale = transform.localScale;
                scale.Scale(new Vector3(reportX, reportY, 1f));
                transform.localScale = scale;

                scale = m_resizablePanel.transform.localScale;
                Vector3 reportVector = new Vector3(1f / reportX, 1f / reportY, 1f);
                scale.Scale(reportVector);
                m_resizablePanel.transform.localScale = scale;

                if (!m_otherTrWithFixScale.IsNullOrEmpty())
                {
                    foreach (Transform tr in m_otherTrWithFixScale)
                    {
                        scale = tr.localScale;
                        scale.Scale(reportVector);
                        tr.localScale = scale;
                    }
                }

                // Moves the tablet back by however far the anchor drifted during scaling, so the
                // anchor stays fixed in the world.
                worldAnchorPosition = m_resizeAnchor.transform.position - worldAnchorPosition;
                transform.position -= worldAnchorPosition;

                // Recomputing the target every frame keeps it following the hand while the tablet
                // itself moves and scales.
                Vector3 mousePos = m_resizablePanel.transform.InverseTransformPoint(m_resizeAnchor.AttachedHand.transform.position);
                CalculateNewSizeAccordingToAnchorPos(mousePos);
            }
        }

        public void OnDrag()
        {
            // The hand position is taken in the panel's local space, the same space as the offsets
            // recorded at drag begin.
            Vector3 anchorPosition = m_resizablePanel.transform.InverseTransformPoint(m_resizeAnchor.AttachedHand.transform.position);
            CalculateNewSizeAccordingToAnchorPos(anchorPosition);
        }

        public void OnDragBegin()
        {
            Vector3 anchorWorldPosition = m_resizablePanel.transform.InverseTransformPoint(m_resizeAnchor.transform.position);
            Vector3 centerWPanelPosition = m_resizablePanel.transform.InverseTransformPoint(this.transform.position);

            // Offsets are stored as absolute values. CalculateNewSizeAccordingToAnchorPos negates
            // the y term, so a hand below the center, with a negative local y, gives a positive
            // height.
            m_currentDistVectorFromMouseToCenter = new Vector2(
                Mathf.Abs(anchorWorldPosition.x - centerWPanelPosition.x),
                Mathf.Abs(anchorWorldPosition.y - centerWPanelPosition.y)
            );
            m_beginValueVector = m_rectTransform.rect.size;
            m_beginDistVectorFromMouseToCenter = m_currentDistVectorFromMouseToCenter;
            // Setting both flags starts the easing in LateUpdate; OnDragEnd clears only
            // m_sizeChanged, which is enough to stop it.
            m_sizeChanged = true;
            m_isDrag = true;
        }

        public void OnDragEnd()
        {
            m_sizeChanged = false;
        }

        protected virtual void CalculateNewSizeAccordingToAnchorPos(Vector3 mousePos)
        {
            Vector3 pos = m_resizablePanel.transform.InverseTransformPoint(transform.position);
            m_currentDistVectorFromMouseToCenter = mousePos - pos;

            // The target scales the starting size by how far the hand now is from the center
            // relative to the starting offset. Example: start size 400 × 300, start offset (200,
            // 150) and hand offset (300, −225) give (600, 450).
            Vector2 newValue = new Vector2(
                m_beginValueVector.x * m_currentDistVectorFromMouseToCenter.x / m_beginDistVectorFromMouseToCenter.x,
                -m_beginValueVector.y * m_currentDistVectorFromMouseToCenter.y / m_beginDistVectorFromMouseToCenter.y
            );

            // A zero starting offset makes the division infinite or NaN, and then the previous
            // target stays.
            if (Single.IsFinite(newValue.x) && Single.IsFinite(newValue.y))
            {
                // We know that the received size is finite.
                m_targetSize = newValue;
            }
        }
    }
}
