using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using WebSocketSharp;

namespace Script.IHM.Desktop
{
    /// <summary>
    /// A single tooltip that follows the mouse over UI. Instance finds the one in the scene or
    /// creates it from the global resources. Both Show methods attach it to the given parent, set
    /// and measure the text, size the background, place it at the mouse and then activate it.
    /// Update keeps it under the pointer each frame, and HideToolTip deactivates it. Show calls are
    /// ignored while it is visible, so a new text needs HideToolTip first.
    /// </summary>
    public class CanvasToolTip : MonoBehaviour
    {
        /// <summary>
        /// Added once to both the preferred width and the preferred height of the text when sizing
        /// the background.
        /// </summary>
        private const float TEXT_PADDING = 8f;

        private static CanvasToolTip s_instance;

        [SerializeField] private TextMeshProUGUI m_toolTipTmp;
        [SerializeField] private RectTransform m_backgroundTransform;

        /// <summary>
        /// Dead zone in the parent's local units: mouse moves no larger than this leave the tooltip
        /// where it is.
        /// </summary>
        [SerializeField] private float m_minLocalDistanceToUpdateTooltipPos;
        [SerializeField] private float m_zPosition;
        [SerializeField] private LocalizeStringEvent m_localizeStringEvent;
        
        private Camera m_uiCamera;
        private RectTransform m_parentRectTransform;
        private Canvas m_canvas;
        private bool m_isVr;

        public static CanvasToolTip Instance
        {
            get
            {
                // Unity's overloaded bool conversion also treats a destroyed instance as missing.
                // The instance is searched for in the scene first and instantiated from the prefab
                // only if none exists.
                if (!s_instance)
                {
                    s_instance = FindObjectOfType<CanvasToolTip>();
                    if (!s_instance)
                    {
                        s_instance = Instantiate(GlobalManager.Instance.GetResources().canvasTooltip)
                            .GetComponent<CanvasToolTip>();
                    }
                }
                return s_instance;
            }
        }
        
        // parent = gameObject having a collider, attached to UI canvas desktop
        private void InitWhenAttachedToNewParent(Transform parent)
        {
            VSPlayer vsPlayer = VSPlayer.Instance;
            
            Transform currentTransform = transform;
            currentTransform.SetParent(parent);
            currentTransform.localRotation = Quaternion.identity;
            // Undoes the parent's x scale, so the tooltip keeps the same world size under any
            // uniformly scaled parent. Example: parent scale 2 gives local scale 0.5.
            currentTransform.localScale = Vector3.one / parent.localScale.x;

            m_parentRectTransform = parent.GetComponent<RectTransform>();
            
            // Looked up after reparenting, so this is the canvas above the new parent.
            m_canvas = GetComponentInParent<Canvas>();
            // The camera must match the render mode for the screen-to-local conversion in
            // UpdatePosition. A world-space canvas uses the player's current camera, Screen Space
            // - Camera uses the overlay canvas's worldCamera, and overlay mode uses null.
            if (m_canvas)
            {
                 if (m_canvas.renderMode == RenderMode.WorldSpace) {
                    m_uiCamera = vsPlayer.GetCurrentCamera();
                } else if (m_canvas.renderMode == RenderMode.ScreenSpaceCamera) {
                    m_uiCamera = vsPlayer.GetOverlayCameraDesktopCanvas().GetComponent<Canvas>().worldCamera;
                } else {
                    m_uiCamera = null;
                }
            }
            else m_uiCamera = null;
            
            // Cached here and read by Update to skip mouse following in VR.
            m_isVr = vsPlayer.IsVRMode();
        }

        public void ShowLocalizedToolTip(Transform parent, string tableName, string keyValue)
        {
            // A visible tooltip is never replaced; the call is simply dropped.
            if (gameObject.activeInHierarchy)
            {
                return;
            }

            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(keyValue))
            {
                return;
            }

            // The parent setup runs only on a parent change, so the canvas and camera cached for
            // the current parent are reused.
            if (transform.parent != parent)
            {
                InitWhenAttachedToNewParent(parent);
            }

            m_localizeStringEvent.StringReference =
                new UnityEngine.Localization.LocalizedString(tableName, keyValue);
            m_localizeStringEvent.RefreshString();
            
            // Reads the resolved string straight into the text, so the preferred size measured
            // next matches it.
            m_toolTipTmp.text = m_localizeStringEvent.StringReference.GetLocalizedString();
            m_backgroundTransform.sizeDelta =
                new Vector2(m_toolTipTmp.preferredWidth + TEXT_PADDING, m_toolTipTmp.preferredHeight + TEXT_PADDING);
            
            // Placed before activation so the tooltip appears directly at the mouse position.
            UpdatePosition();
            
            gameObject.SetActive(true);
        }
        
        public void ShowTooltip(Transform parent, string text)
        {
            if (gameObject.activeInHierarchy)
            {
                return;
            }
            
            if (transform.parent != parent)
            {
                InitWhenAttachedToNewParent(parent);
            }
            
            m_toolTipTmp.text = text;
            m_backgroundTransform.sizeDelta =
                new Vector2(m_toolTipTmp.preferredWidth + TEXT_PADDING, m_toolTipTmp.preferredHeight + TEXT_PADDING);

            UpdatePosition();
            
            gameObject.SetActive(true);
        }
        
        public void HideToolTip()
        {
            if (gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
            }
        }


        private void Update()
        {
            // not same camera if VR mode + overlay mode for tablette
            if (m_isVr && m_canvas && m_canvas.renderMode == RenderMode.WorldSpace)
            {
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // IsNullOrEmpty here is the WebSocketSharp string extension.
            if (m_toolTipTmp.text.IsNullOrEmpty())
            {
                return;
            }

            UpdatePosition();
        }

        private void UpdatePosition()
        {
            Vector3 mousePos = Input.mousePosition;
            // When the screen point can't be mapped into the parent rectangle, the position and
            // alignment stay unchanged.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform, mousePos, m_uiCamera,
                    out Vector2 localPoint))
            {
                if (Vector2.Distance(localPoint, transform.localPosition) > m_minLocalDistanceToUpdateTooltipPos)
                {
                    transform.localPosition = new Vector3(localPoint.x, localPoint.y, m_zPosition);
                }

                // Flips to right alignment when the text would pass the right screen edge. The
                // check runs only on non-world-space canvases, where mouse pixels and Screen.width
                // share units. Example: width 1920, mouse x 1800, text 200 gives 2000 > 1920, so
                // BottomRight is used.
                if (mousePos.x + m_toolTipTmp.preferredWidth > Screen.width && m_canvas &&
                    m_canvas.renderMode != RenderMode.WorldSpace)
                {
                    AlignText(TextAlignmentOptions.BottomRight);
                }
                else
                {
                    AlignText(TextAlignmentOptions.BottomLeft);
                }
            }
        }

        private void AlignText(TextAlignmentOptions align)
        {
            // Nothing is reapplied when the alignment already matches, so the per-frame calls stay
            // cheap.
            if (m_toolTipTmp.alignment == align)
            {
                return;
            }

            // Right alignment mirrors the background with x scale -1 and offsets the text 4 units
            // left; left alignment uses 4 units right. Both offset the text 4 units up.
            var isAligningRight = align == TextAlignmentOptions.BottomRight;
            var position = align == TextAlignmentOptions.BottomRight ? new Vector2(-4f, 4f) : new Vector2(4f, 4f);
            var scale = isAligningRight ? new Vector3(-1f, 1f, 1f) : Vector3.one;
            
            m_toolTipTmp.alignment = align;
            m_toolTipTmp.rectTransform.anchoredPosition = position;
            m_backgroundTransform.transform.localScale = scale;
        }
    }
}
