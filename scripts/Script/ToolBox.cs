using Script.IHM.Desktop;
using Script.Network.Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using WebSocketSharp;

namespace Script
{
    /// <summary>
    /// Represents the ToolBox : This is where are placed every tools. The ToolBox is composed with tools category that package tools by category.
    /// </summary>
    public class ToolBox : MonoBehaviour
    {
        // Reference of the RectTransform attached from the Overview gameobject
        // This RectTransform is the one that displays tools and categories
        // This way we can reactivate the proper Rectransform and his son instead of every one
        // attached to the Overview gameobject.
        [SerializeField] private RectTransform m_currentObj;

        /// <summary>
        /// Color to set when the button is pressed
        /// </summary>
        [SerializeField] private Color m_pressedColor;

        /// <summary>
        /// Color to set when the button isn't pressed
        /// </summary>
        [SerializeField] private Color m_defaultColor;

        /// <summary>
        /// Background image to change when the button is pressed to display pressed Color
        /// </summary>
        [SerializeField] private Image m_image;

        /// <summary>
        /// Every categories to active when button is pressed
        /// </summary>
        [SerializeField] private List<GameObject> m_categories;

        /// <summary>
        /// The translation unit database
        /// </summary>
        [SerializeField] private string m_tableName;

        /// <summary>
        /// The translation key for translation
        /// </summary>
        [SerializeField] private string m_tableKey;

        /// <summary>
        /// The text to display if the translation fails.
        /// </summary>
        [SerializeField] private string m_fallbackText;

        /// <summary>
        /// The horizontal layout
        /// </summary>
        [SerializeField] private HorizontalLayoutGroup m_layout;

        /// <summary>
        /// The state of the button : pressed or unpressed
        /// </summary>
        private bool m_isPressed;

        private void HideToolTip()
        {
            CanvasToolTip.Instance.HideToolTip();
        }

        /// <summary>
        /// Subscribes in Awake and unsubscribes in OnDestroy, so a locale change also rebuilds the
        /// layout while this object is inactive.
        /// </summary>
        private void Awake()
        {
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        /// <summary>
        /// When no CanvasToolTip instance exists, the null check only skips hiding; the show calls
        /// below still use the instance.
        /// </summary>
        private void InitializeTooltip()
        {
            CanvasToolTip canvasToolTip = CanvasToolTip.Instance;

            if (canvasToolTip != null)
            {
                canvasToolTip.HideToolTip();
            }

            // Translated tool tip
            if (!m_tableKey.IsNullOrEmpty() && !m_tableName.IsNullOrEmpty())
            {
                canvasToolTip.ShowLocalizedToolTip((this.transform), m_tableName, m_tableKey);
            }
            // Hardcoded tool tip
            else
            {
                canvasToolTip.ShowTooltip(this.transform, m_fallbackText);
            }
        }

        /// <summary>
        /// Method called when the mouse pointer is hovering the background image.
        /// </summary>
        public void OnMouseEnterCell()
        {
            InitializeTooltip();
        }

        /// <summary>
        /// Method called when the mouse pointer is hovering off the background image.
        /// </summary>
        public void OnMouseExitCell()
        {
            HideToolTip();
        }

        /// <summary>
        /// The layout is rebuilt on each of the next two frames because categories that have just
        /// been switched on or off only get their final sizes after a frame has passed.
        /// </summary>
        private IEnumerator RefreshLayoutNextFrame()
        {
            yield return null;
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_currentObj);
            yield return null;
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_currentObj);
        }

        /// <summary>
        /// Method called when the user clics the background image, this will show / hide every categories that are packaged in
        /// </summary>
        public virtual void OnClicked()
        {
            // Switch m_isPressed value
            if (!m_isPressed)
            {
                m_image.color = m_pressedColor;

                foreach (GameObject category in m_categories)
                {
                    category.SetActive(true);
                }
                // This needs to be done for a unlabeled reason otherwhile the padding will disturb the center point giving a little space
                m_layout.padding.right = 5;
                
                m_isPressed = true;
            }
            else
            {
                m_image.color = m_defaultColor;

                foreach (GameObject category in m_categories)
                {
                    category.SetActive(false);
                }
                // This needs to be done for a unlabeled reason otherwhile the padding will disturb the center point giving a little space
                m_layout.padding.right = 0;

                m_isPressed = false;
            }
            StartCoroutine(RefreshLayoutNextFrame());
        }

        /// <summary>
        /// Method called when the locale has changed. It forces the layout rebuild.
        /// </summary>
        /// <param name="locale">The locale</param>
        public void OnLocaleChanged(UnityEngine.Localization.Locale locale)
        {
            StartCoroutine(RefreshLayoutNextFrame());
        }

        private void OnDestroy()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }
    }
}
