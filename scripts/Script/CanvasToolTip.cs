using Nova;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using WebSocketSharp;
namespace Script
{
    /// <summary>
    /// Tooltip shared by every toolbar cell; it reparents itself under whichever element asks for
    /// it and follows the mouse in Update while its text is non-empty.
    /// </summary>
    public class CanvasToolTip : MonoBehaviour
    {
        #region Singleton
        private static CanvasToolTip s_instance;
        public static CanvasToolTip Instance
        {
            get
            {
                // Lookup order is cached instance, then any instance in the scene, then a fresh
                // copy of the resource prefab; only that fresh copy runs InitAtInstanciation.
                if (!s_instance)
                {
                    s_instance = FindObjectOfType<CanvasToolTip>();
                    if (!s_instance)
                    {
                        s_instance = Instantiate(General.Managers.GlobalManager.Instance.GetResources().canvasTooltip).GetComponent<CanvasToolTip>();
                        s_instance.InitAtInstanciation();
                    }
                }

                return s_instance;
            }
        }
        #endregion
        [SerializeField] private TextMeshProUGUI m_toolTipTmp;
        [SerializeField] private RectTransform m_backgroundTransform;
        [SerializeField] private float m_minLocalDistanceToUpdateTooltipPos;
        [SerializeField] private float m_zPosition;
        private const float TEXT_PADDING = 8f;
        private Camera m_uiCamera;
        private UnityEngine.Localization.Components.LocalizeStringEvent m_localizeStringEvent;
        private RectTransform m_parentRectTransform;
        private Canvas m_canvas;

        private void InitAtInstanciation()
        {
            // The localization component is fetched only when the tooltip is created from the
            // prefab, so a scene-placed instance must be set up some other way before
            // ShowLocalizedToolTip uses it.
            m_localizeStringEvent = m_toolTipTmp.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>();
        }

        private void InitWhenAttachedToNewParent(Transform parent)
        {
            var thisTransform = transform;
            thisTransform.SetParent(parent);
            m_parentRectTransform = parent.GetComponent<RectTransform>();
            m_canvas = GetComponentInParent<Canvas>();
            thisTransform.SetParent(parent.transform); // so that the local transforms are based from the parent
            thisTransform.localRotation = Quaternion.identity;
            // Dividing by the parent's x scale cancels a uniformly scaled parent, so the tooltip
            // keeps its on-screen size; a parent scale of 2 gives a local scale of 0.5.
            thisTransform.localScale = Vector3.one / parent.localScale.x;
            if (m_canvas)
            {
                // set the right camera depending of the render mode of the canvas
                if (m_canvas.renderMode == RenderMode.ScreenSpaceCamera)
                {
                    // Screen-space-camera canvases convert mouse points through the active player
                    // camera, and overlay canvases through the overlay desktop canvas's world
                    // camera; any other mode passes a null camera.
                    m_uiCamera = VSPlayer.Instance.GetCurrentCamera();
                }
                else if (m_canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    m_uiCamera = VSPlayer.Instance.GetOverlayCameraDesktopCanvas().GetComponent<Canvas>().worldCamera;
                }
                else
                {
                    m_uiCamera = null;
                }
            }
            else
            {
                m_uiCamera = null;
            }
        }

        public void ShowLocalizedToolTip(Transform parent, string tableName, string keyValue)
        {
            // A tooltip that is already showing is left untouched, so a second hover has no effect
            // until HideToolTip runs.
            if (gameObject.activeInHierarchy)
                return;
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(keyValue))
                return;
            if (transform.parent != parent)
            {
                InitWhenAttachedToNewParent(parent);
            }

            // Activation comes before the text and size are set so the preferred width read below
            // reflects the active layout.
            gameObject.SetActive(true); // so that the overlay will be on the UI layer and in the top of the overlay canvas

            // set localized text
            m_localizeStringEvent.StringReference = new LocalizedString(tableName, keyValue);
            m_localizeStringEvent.RefreshString();
            // The resolved string is also written to the text directly so preferredWidth and
            // preferredHeight are correct right now instead of waiting for the localization event.
            m_toolTipTmp.text = m_localizeStringEvent.StringReference.GetLocalizedString();

            //this is done after gameObject.setactive(true) because setting the gameObject to true may change the width of the text (causing visual artifacts for example)
            m_backgroundTransform.sizeDelta = new Vector2(m_toolTipTmp.preferredWidth + TEXT_PADDING,
                m_toolTipTmp.preferredHeight + TEXT_PADDING);
        }

        public void ShowTooltip(Transform parent, string text)
        {
            if (gameObject.activeInHierarchy)
                return;
            if(transform.parent != parent)
            {
                
                InitWhenAttachedToNewParent(parent);
            }

            // Unlike the localized path, the text is set before activation; an empty string still
            // activates the object but Update then leaves it where it is.
            m_toolTipTmp.text = text;
            gameObject.SetActive(true); // so that the overlay will be on the UI layer and in the top of the overlay canvas

            //this is done after gameObject.setactive(true) because setting the gameObject to true may change the width of the text (causing visual artifacts for example)
            m_backgroundTransform.sizeDelta = new Vector2(m_toolTipTmp.preferredWidth + TEXT_PADDING,
            m_toolTipTmp.preferredHeight + TEXT_PADDING);
        }

        public void HideToolTip()
        {
            if (gameObject.activeInHierarchy)
                gameObject.SetActive(false);
        }

        private void Update()
        {
            // Empty text also skips the right-edge alignment check.
            if (m_toolTipTmp.text.IsNullOrEmpty())
                return;
            if (VSPlayer.Instance.IsVRMode())
                return;
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTransform,
                (Vector2)InputManager.Instance.MousePosition, m_uiCamera, out pos);
            // A zero result is taken as a failed conversion and the tooltip stays where it was,
            // although the exact parent centre also gives zero.
            if (pos != Vector2.zero)
            {
                // Small mouse moves under this threshold are ignored so the tooltip does not
                // jitter.
                if(Vector2.Distance(pos, transform.localPosition) > m_minLocalDistanceToUpdateTooltipPos)
                {
                    transform.localPosition = new Vector3(pos.x, pos.y, m_zPosition);
                }
            }

            //if it too close to the right part of the screen, align the text to the right
            if (InputManager.Instance.MousePosition.x + m_toolTipTmp.preferredWidth > Screen.width)
            {
                //allign text to right
                AlignText(TextAlignmentOptions.TopRight, new Vector2(-4, 4), new Vector3(-1, 1, 1));
            }
            else
            {
                //allign text to left
                AlignText(TextAlignmentOptions.TopLeft, new Vector2(4, 4), Vector3.one);
            }
        }

        /// <summary>
        /// Returning early when the alignment is already set keeps the anchored position and
        /// background scale from being rewritten every frame.
        /// </summary>
        private void AlignText(TextAlignmentOptions align, Vector2 textPos, Vector3 bgScale)
        {
            if (m_toolTipTmp.alignment == align)
                return;
            m_toolTipTmp.alignment = align;
            m_toolTipTmp.rectTransform.anchoredPosition = textPos;
            // An x scale of -1 mirrors the background so it grows leftwards from the cursor.
            m_backgroundTransform.transform.localScale = bgScale;
        }
        

    }
}
