/*
 * Keeps a BoxCollider sized to a RectTransform, with optional X and Y insets, so a UI panel can be
 * hit with a collider. A resize coroutine runs on enable, on start, and whenever LateUpdate sees
 * the rect size drift more than 0.01 from the last recorded size. The m_isResizing flag stops
 * LateUpdate from starting another resize while one is waiting for the end of the frame.
 */
using System.Collections;
using UnityEngine;

namespace Script.IHM
{
    public class VrColliderAutoSizing : MonoBehaviour
    {
        [SerializeField]
        private BoxCollider m_collider;

        [SerializeField]
        private RectTransform m_rectTransform;

        [SerializeField]
        private float m_offsetX;

        [SerializeField]
        private float m_offsetY;

        [SerializeField]
        private float m_colliderDepths = 10;

        [SerializeField]
        private bool m_useNewMethod;

        /// <summary>
        /// Size recorded after the last resize, compared each LateUpdate to detect layout changes.
        /// </summary>
        private Vector2 m_lastKnownSize;

        private bool m_isResizing;

        private void Awake()
        {
            m_lastKnownSize = m_rectTransform.rect.size;
        }

        private void OnEnable()
        {
            StartCoroutine(ResizeCollider());
        }

        private void Start()
        {
            StartCoroutine(ResizeCollider());
        }

        private void LateUpdate()
        {
            if (m_isResizing)
                return;

            if (Vector2.Distance(m_rectTransform.rect.size, m_lastKnownSize) > 0.01f)
                StartCoroutine(ResizeCollider());
        }

        private IEnumerator ResizeCollider()
        {
            m_isResizing = true;

            // Waiting until the end of the frame lets layout settle before the rect size is read.
            yield return new WaitForEndOfFrame();

            Vector2 rectSize = m_rectTransform.rect.size;
            // The offsets shrink the collider in X and Y. For example, a 200x100 rect with offsets
            // 10 and 4 gives a 190x96 collider with the configured depth.
            m_collider.size = new Vector3(rectSize.x - m_offsetX, rectSize.y - m_offsetY, m_colliderDepths);
            
            SetColliderCenter();

            // The size is recorded again after resizing, so LateUpdate stops retriggering until
            // the rect changes once more.
            m_lastKnownSize = m_rectTransform.rect.size;
            m_isResizing = false;
        }

        private void SetColliderCenter()
        {
            // The center is changed only for a rect anchored at the top-left corner, with both
            // anchors at (0,1). Any other anchoring keeps the collider's current center.
            if (m_rectTransform.anchorMax == Vector2.up && m_rectTransform.anchorMin == Vector2.up)
            {
                if (m_useNewMethod)
                {
                    m_collider.center = Vector3.zero;

                    return;
                }

                //keeping this for historical reasons
                Vector2 sizeDelta = m_rectTransform.sizeDelta;
                // Offsets the center by half the sizeDelta, to the right and downward. For
                // example, a sizeDelta of 200x100 gives (100, -50, 0).
                m_collider.center = new Vector3(sizeDelta.x / 2, -sizeDelta.y / 2, 0);
            }
        }
    }
}
