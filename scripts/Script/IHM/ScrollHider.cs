/*
 * Hides a UI element inside a scroll view when too little of it lies in the viewport, and shows it
 * again otherwise, through its CanvasGroup alpha and raycast blocking. LateUpdate runs the check
 * every frame once a viewport is assigned, either in the inspector or by Initialize, which also
 * fills in a missing RectTransform or CanvasGroup from this object. CheckHide moves the element's
 * world corners into viewport local space and tests them, with a tolerance, against the viewport's
 * corners using one of two routines. The element stays visible when either resulting flag is true.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM
{
    public class ScrollHider : MonoBehaviour
    {
        [SerializeField] private RectTransform m_scrollRectViewport;
        [SerializeField] private RectTransform m_rectTransform;
        [SerializeField] protected CanvasGroup m_canvasGroup;
        [SerializeField] private Direction m_direction;
        [SerializeField] private bool m_takeIntoAccountTheCenterToHideOrShow = true;
        /// <summary>
        /// Used only when m_takeIntoAccountTheCenterToHideOrShow is false. A partly visible element
        /// stays shown only if the shown fraction on each axis reaches one minus this value, so the
        /// default 0.5 needs at least half on both axes.
        /// </summary>
        [SerializeField] protected float m_percentageOfHiddenRectToHideTotal = .5f;
        /// <summary>
        /// Margin, in viewport local units, by which IsInRect widens the viewport on every side.
        /// </summary>
        [SerializeField] protected float m_errorOnRect = 0.1f;

        private ScrollRect m_scrollRect;
        
        public void Initialize(ScrollRect scrollRect)
        {
            m_scrollRect = scrollRect;
            m_scrollRectViewport = m_scrollRect.viewport.GetComponent<RectTransform>();
            // References set in the inspector are kept, and only missing ones fall back to
            // components on this object.
            if(!m_rectTransform)
            {
                m_rectTransform = GetComponent<RectTransform>();
            }

            if(!m_canvasGroup)
            {
                m_canvasGroup = GetComponent<CanvasGroup>();
            }
        }

        private IEnumerator InitializeHideCheck()
        {
            // wait one frame to let the layout system update
            yield return null;
            CheckHide(Vector2.zero);
        }

        private void CheckHideVr()
        {
            CheckHide(Vector2.zero);
        }

        private void CheckHide(Vector2 inputValue)
        {
            // Both corner arrays come in the order bottom-left, top-left, top-right, bottom-right,
            // so index 0 is taken as the minimum corner and index 2 as the maximum.
            Vector3[] viewPortCornersInLocal = new Vector3[4];
            m_scrollRectViewport.GetLocalCorners(viewPortCornersInLocal);
            Vector3[] thisRectCornersInWorld = new Vector3[4];
            m_rectTransform.GetWorldCorners(thisRectCornersInWorld);

            bool notFullyShown = true;
            bool fullyShown = true;

            switch(m_direction)
            {
                case Direction.MultiDirectional:
                    // this algorithm support any combinations of scroll direction and support many rectangle
                    // but does not support viewport being rotated
                    ComputeMultiDirection(viewPortCornersInLocal, thisRectCornersInWorld, out fullyShown, out notFullyShown);
                    break;
                case Direction.UniDirectional:
                    ComputeUniDirection(viewPortCornersInLocal, thisRectCornersInWorld, out fullyShown, out notFullyShown);
                    break;
            }

            // Only the OR of the two flags is used, so which out argument receives which flag does
            // not change the result.
            if(notFullyShown || fullyShown)
            {
                ShowLine();
            }
            else
            {
                HideLine();
            }
        }

        protected virtual void HideLine()
        {
            // Alpha is written only when it changes. Turning off raycast blocking keeps the hidden
            // element from receiving clicks.
            if (m_canvasGroup.alpha > 0f)
            {
                m_canvasGroup.alpha = 0f;
                m_canvasGroup.blocksRaycasts = false;
            }
        }

        protected virtual void ShowLine()
        {
            if (m_canvasGroup.alpha < 1f)
            {
                m_canvasGroup.alpha = 1f;
                m_canvasGroup.blocksRaycasts = true;
            }
        }

        private void ComputeMultiDirection(Vector3[] viewPortCornersInLocal, Vector3[] thisRectCornersInWorld, out bool notFullyShown, out bool fullyShown)
        {

            Vector3[] thisRectCornersCalculatedInViewportSpace = new Vector3[4];
            for (int i = 0; i < 4; ++i)
            {
                // Bringing the element's corners into viewport space lets both rectangles be
                // compared in the same coordinates.
                thisRectCornersCalculatedInViewportSpace[i] = m_scrollRectViewport.InverseTransformPoint(thisRectCornersInWorld[i]);
            }
            Vector3 bottomLeft = viewPortCornersInLocal[0];
            Vector3 topRight = viewPortCornersInLocal[2];

            Vector3 middlePoint = (thisRectCornersCalculatedInViewportSpace[0] + thisRectCornersCalculatedInViewportSpace[1] + thisRectCornersCalculatedInViewportSpace[2] + thisRectCornersCalculatedInViewportSpace[3]) / 4.0f;
            bool bottomLeftIsIn = IsInRect(thisRectCornersCalculatedInViewportSpace[0], bottomLeft, topRight);
            bool topLeftIsIn = IsInRect(thisRectCornersCalculatedInViewportSpace[1], bottomLeft, topRight);
            bool topRightIsIn = IsInRect(thisRectCornersCalculatedInViewportSpace[2], bottomLeft, topRight);
            bool bottomRightIsIn = IsInRect(thisRectCornersCalculatedInViewportSpace[3], bottomLeft, topRight);
            bool middlePointIsIn = IsInRect(middlePoint, bottomLeft, topRight);

            bool areAllOut = !bottomRightIsIn && !bottomLeftIsIn && !topLeftIsIn && !topRightIsIn;
            bool onlyMiddleIsIn = areAllOut && !middlePointIsIn;
            // Also counts as fully shown when the element is larger than the viewport and covers
            // it, so that every corner is outside but the center is inside.
            fullyShown = ((topRightIsIn && bottomLeftIsIn && topLeftIsIn && bottomRightIsIn) || (areAllOut && middlePointIsIn));
            // True for a partial overlap, with some corners inside but not all. An element with
            // every corner and the center outside gets false here and is hidden.
            bool moreThanNecessaryIsOut = !fullyShown && !onlyMiddleIsIn;

            if (moreThanNecessaryIsOut && !m_takeIntoAccountTheCenterToHideOrShow)
            {
                // Measures, per axis, how much of the element lies between the viewport edges.
                // Example: a viewport with y from -100 to 100 and an element with y from 80 to 140
                // give sizeY 60 and a shown part of 60 - 40 = 20. That is about 0.33, below 0.5,
                // so with the default threshold the element is hidden.
                float yMax = thisRectCornersCalculatedInViewportSpace[2].y;
                float yMin = thisRectCornersCalculatedInViewportSpace[0].y;
                float xMax = thisRectCornersCalculatedInViewportSpace[2].x;
                float xMin = thisRectCornersCalculatedInViewportSpace[0].x;
                float sizeY = Mathf.Abs(yMax - yMin);
                float sizeX = Mathf.Abs(xMax - xMin);

                float sizeOfShownYMesure = sizeY;
                if (yMax > topRight.y)
                {
                    sizeOfShownYMesure -= yMax - topRight.y;
                }
                if (yMin < bottomLeft.y)
                {
                    sizeOfShownYMesure -= bottomLeft.y - yMin;
                }
                float percentageShownY = sizeOfShownYMesure / sizeY;
                
                float sizeOfShownXMesure = sizeX;
                if (xMax > topRight.x)
                {
                    sizeOfShownXMesure -= xMax - topRight.x;
                }
                if (xMin < bottomLeft.x)
                {
                    sizeOfShownXMesure -= bottomLeft.x - xMin;
                }
                float percentageShownX = sizeOfShownXMesure / sizeX;
                moreThanNecessaryIsOut &= percentageShownX >= 1.0f - m_percentageOfHiddenRectToHideTotal && percentageShownY >= 1.0f - m_percentageOfHiddenRectToHideTotal;
            }

            // With the center rule on, a partial overlap stays shown only if the element's center
            // is inside the viewport. With it off, the fraction test above has already decided.
            notFullyShown = moreThanNecessaryIsOut && (middlePointIsIn || !m_takeIntoAccountTheCenterToHideOrShow);
        }

        private void ComputeUniDirection(Vector3[] viewPortCornersInLocal, Vector3[] thisRectCornersInWorld, out bool notFullyShown, out bool fullyShown)
        {
            // this algorithm support only one direction but is faster
            // and dose not support ScrollRect being rotated
            Vector3 top = m_scrollRectViewport.InverseTransformPoint(thisRectCornersInWorld[0]);
            Vector3 bottom = m_scrollRectViewport.InverseTransformPoint(thisRectCornersInWorld[2]);
            Vector3 bottomLeft = viewPortCornersInLocal[0];
            Vector3 topRight = viewPortCornersInLocal[2];
            Vector3 mediumPoint = (top + bottom) / 2;

            bool topIsIn = IsInRect(top, bottomLeft, topRight);
            bool bottomIsIn = IsInRect(bottom, bottomLeft, topRight);
            bool mediumPointIsIn = IsInRect(mediumPoint, bottomLeft, topRight);
            bool areAllOut = !topIsIn && !bottomIsIn;
            bool onlyMiddleIsIn = areAllOut && !mediumPointIsIn;
            fullyShown = (topIsIn && bottomIsIn) || (areAllOut && mediumPointIsIn);
            bool moreThanNecessaryIsOut = !fullyShown && !onlyMiddleIsIn;

            if (moreThanNecessaryIsOut && !m_takeIntoAccountTheCenterToHideOrShow)
            {
                float yMax = bottom.y;
                float yMin = top.y;
                float xMax = bottom.x;
                float xMin = top.x;

                float distanceBetweenPoints = Mathf.Abs(yMax - yMin);
                float widthOfTheLine = Mathf.Abs(xMax - xMin);

                float sizeOfShownLine = distanceBetweenPoints;
                if (yMax > topRight.y)
                {
                    sizeOfShownLine -= yMax - topRight.y;
                }
                if (yMin < bottomLeft.y)
                {
                    sizeOfShownLine -= bottomLeft.y - yMin;
                }
                float percentageShown = sizeOfShownLine / distanceBetweenPoints;
                
                float widthLineShown = widthOfTheLine;
                if (xMax > topRight.x)
                {
                    widthLineShown -= xMax - topRight.x;
                }
                if (xMin < bottomLeft.x)
                {
                    widthLineShown -= bottomLeft.x - xMin;
                }
                float percentageWidthShown = widthLineShown / widthOfTheLine;

                // Same per-axis fraction test as the multi-directional routine, applied to the
                // span between the two corners.
                moreThanNecessaryIsOut &= percentageWidthShown >= 1.0f - m_percentageOfHiddenRectToHideTotal && percentageShown >= 1.0f - m_percentageOfHiddenRectToHideTotal;
            }

            notFullyShown = moreThanNecessaryIsOut && (mediumPointIsIn || !m_takeIntoAccountTheCenterToHideOrShow);
        }

        private bool IsInRect(Vector3 pointToCheck, Vector3 bottomLeftCorner, Vector3 upperRightCorner)
        {
            // Bounds are inclusive and widened by m_errorOnRect. With 0.1, a point at x = -100.05
            // against a left edge at -100 counts as inside.
            return pointToCheck.x >= bottomLeftCorner.x - m_errorOnRect && pointToCheck.y >= bottomLeftCorner.y - m_errorOnRect
                && pointToCheck.x <= upperRightCorner.x + m_errorOnRect && pointToCheck.y <= upperRightCorner.y + m_errorOnRect;
        }

        private void LateUpdate()
        {
            // Until a viewport is assigned nothing is checked, so the element keeps whatever alpha
            // it already has.
            if (m_scrollRectViewport)
            {
                CheckHideVr();
            }
        }

        /// <summary>
        /// Chooses which routine CheckHide runs.
        /// </summary>
        private enum Direction
        {
            MultiDirectional = 0,
            UniDirectional = 1
        }
    }
}
