/*
 * Places a single UI outline on a canvas that mirrors an orthographic top-down camera view, sized
 * and positioned from an object's world-space bounds. The bounds' horizontal offset from the
 * camera and their size are scaled into fractions of the camera's visible area, then into canvas
 * units. Each call replaces the previous outline and removes the new one again if its position
 * falls outside the canvas rect.
 */
using UnityEngine;
using VS.Util;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class OutlineOnPlan : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_outlinePrefab;

        [SerializeField]
        private GameObject m_outlineInstance;

        [SerializeField]
        private Camera m_orthoPlanCamera;

        [SerializeField]
        private RectTransform m_targetCanvasRectTransform;

        /// <summary>
        /// Lower limits in canvas units, applied after the margin has been added.
        /// </summary>
        [SerializeField]
        private float m_outlineMinimumWidth = 15;

        [SerializeField]
        private float m_outlineMinimumHeight = 15;

        /// <summary>
        /// Extra canvas units added to the scaled bounds size so the outline surrounds the object
        /// rather than touching it.
        /// </summary>
        [SerializeField]
        private float m_outlineWidthMargin = 10;

        [SerializeField]
        private float m_outlineHeightMargin = 10;

        /// <summary>
        /// Only checks the references and logs a missing one; the outline method does not repeat
        /// these checks.
        /// </summary>
        private void Start()
        {
            if (!m_orthoPlanCamera)
            {
                Debug.LogError("[OutlineOnPlan] Start :: No ortho camera referenced");
                return;
            }

            if (!m_outlinePrefab)
            {
                Debug.LogError("[OutlineOnPlan] Start :: No outline prefab referenced");
                return;
            }

            if (!m_targetCanvasRectTransform)
            {
                Debug.LogError("[OutlineOnPlan] Start :: No target canvas referenced");
                return;
            }
        }

        public void OutlineObjectOnPlanBasedOnRealObjectsBoundsInWorld(Bounds boundsInWorld)
        {
            // Only one outline exists at a time, so any previous instance is removed first.
            DestroyOutline();

            // The orthographic size is half the vertical view extent, so with size 5 and aspect 2
            // the view covers 10 by 20 world units.
            float screenHeight = m_orthoPlanCamera.orthographicSize * 2;
            float screenWidth = screenHeight * m_orthoPlanCamera.aspect;
            // The z component uses the view height, so world depth maps to the canvas's vertical
            // axis.
            Vector3 inverseScreenSize = new Vector3(1 / screenWidth, 1 / screenHeight, 1 / screenHeight);

            Vector3 boundsCenterFlatten = boundsInWorld.center;
            // Height is zeroed on both points so only the horizontal offset from the camera
            // counts.
            boundsCenterFlatten.y = 0;
            Vector3 cameraPositionFlatten = m_orthoPlanCamera.transform.position;
            cameraPositionFlatten.y = 0;
            Vector3 toBoundsCenterInScreenUnit = Vector3.Scale(boundsCenterFlatten - cameraPositionFlatten, inverseScreenSize);
            Vector3 boundsDimensionInScreenUnit = Vector3.Scale(boundsInWorld.size, inverseScreenSize);

            // Parented to the target canvas so anchoredPosition and sizeDelta are in that canvas's
            // units.
            this.m_outlineInstance =
                Instantiate(this.m_outlinePrefab, this.m_targetCanvasRectTransform);
            Rect targetCanvasRect = this.m_targetCanvasRectTransform.rect;
            float targetWidth = targetCanvasRect.width;
            float targetHeight = targetCanvasRect.height;
            RectTransform outlineRectTransform = this.m_outlineInstance.GetComponent<RectTransform>();
            // With a 20-unit view width, a bounds width of 2 gives 0.1, and on an 800-unit canvas
            // 0.1 * 800 + 10 = 90.
            float widthOfImage =
                Mathf.Max(boundsDimensionInScreenUnit.x * targetWidth + this.m_outlineWidthMargin, this.m_outlineMinimumWidth);
            float heightOfImage = Mathf.Max(boundsDimensionInScreenUnit.z * targetHeight + this.m_outlineHeightMargin,
                m_outlineMinimumHeight);
            Vector2 newSizeDelta = new Vector2(widthOfImage, heightOfImage);
            // World x is negated while world z is not; an offset of +5 in x on a 20-unit view and
            // 800-unit canvas gives anchored x -200.
            Vector2 newAnchoredPosition = new Vector2(-toBoundsCenterInScreenUnit.x * targetWidth,
                toBoundsCenterInScreenUnit.z * targetHeight);
            outlineRectTransform.anchoredPosition = newAnchoredPosition;
            outlineRectTransform.sizeDelta = newSizeDelta;

            // The anchored position is tested against the canvas rect, which is expressed relative
            // to the canvas pivot.
            if (!targetCanvasRect.Contains(newAnchoredPosition))
            {
                DestroyOutline();
            }
        }

        public void DestroyOutline()
        {
            if (m_outlineInstance)
            {
                GameObjectUtil.Destroy(m_outlineInstance);
            }
        }
    }
}
