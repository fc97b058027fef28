using Script.IHM.Desktop;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using WebSocketSharp;

namespace Script
{
    /// <summary>
    /// Represents a ToolBoxCategory GameObject, it is a container for tools
    /// </summary>
    public class ToolBoxCategory : MonoBehaviour
    {
        /// <summary>
        /// Reference on the direct parent container that manage the positioning
        /// </summary>
        [SerializeField] public RectTransform m_containerRect;

        /// <summary>
        /// Reference on the current rect
        /// </summary>
        [SerializeField] public RectTransform m_currentObjRect;

        /// <summary>
        /// Attached where to attach the text to display information on it
        /// </summary>
        [SerializeField] public RectTransform m_parentObjRect;

        /// <summary>
        /// The category text
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_text;

        /// <summary>
        /// The color to use when the category is pressed.
        /// </summary>
        [SerializeField] private Color m_activeColor;

        /// <summary>
        /// The color to use when the category is unpressed or idle. 
        /// </summary>
        [SerializeField] private Color m_inactiveColor;

        /// <summary>
        /// The tools packaged in the category
        /// </summary>
        [FormerlySerializedAs("m_categories")]
        [SerializeField]
        protected List<GameObject> m_tools;

        /// <summary>
        /// The translation unit database
        /// </summary>
        [SerializeField] protected string m_tableName;

        /// <summary>
        /// The translation key for translation
        /// </summary>
        [SerializeField] protected string m_tableKey;

        /// <summary>
        /// The image on the board
        /// </summary>
        [SerializeField] protected Image m_containerImage;


        /// <summary>
        /// The color to use when the category is pressed.
        /// </summary>
        [SerializeField] protected Color m_activeContainerImage;

        /// <summary>
        /// The color to use when the category is unpressed or idle. 
        /// </summary>
        [SerializeField] protected Color m_inactiveContainerImage;

        /// <summary>
        /// The state of the category. Pressed XOR not pressed.
        /// </summary>
        private bool m_isPressed = true;

        private void HideToolTip()
        {
            CanvasToolTip.Instance.HideToolTip();
        }


        // Initialize the Tooltip to display on the tool
        private void InitializeTooltip()
        {
            CanvasToolTip canvasToolTip = CanvasToolTip.Instance;

            if (!m_tableKey.IsNullOrEmpty() && !m_tableName.IsNullOrEmpty())
            {
                canvasToolTip.ShowLocalizedToolTip((this.transform), m_tableName, m_tableKey);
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
        /// Method called when the mouse pointer isn't hovering the background image.
        /// </summary>
        public void OnMouseExitCell()
        {
            HideToolTip();
        }

        /// <summary>
        /// Method called when the background tool image is clicked. It will open / close a category with packaged tools inside.
        /// </summary>
        public void OnClicked()
        {
            // Switch isPressed value
            if (!m_isPressed)
            {
                // Activated the category as the category was reactive / unpressed
                foreach (GameObject j in m_tools)
                {
                    j.SetActive(true);
                }

                // Changing the display color.
                m_text.color = m_activeColor;

                m_containerImage.color = m_activeContainerImage;

                // Rebuild the layout hierarchie to take into account the reactive GameObject
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_containerRect);
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_currentObjRect);
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_parentObjRect);

                m_isPressed = true;
            }
            else
            {
                // Desactivated the category as the category was active / pressed
                foreach (GameObject j in m_tools)
                {
                    j.SetActive(false);
                }


                // Changing the display color.
                m_text.color = m_inactiveColor;

                m_containerImage.color = m_inactiveContainerImage;

                // Rebuild the layout hierarchie to take into account the reactive GameObject
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_containerRect);
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_currentObjRect);
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_parentObjRect);

                m_isPressed = false;
            }
        }

        /// <summary>
        /// Method used to obtain the current tools attached as a list
        /// </summary>
        /// <returns>The tools attached</returns>
        public List<ToolBoxItem> GetTools()
        {
            List<ToolBoxItem> tools = new List<ToolBoxItem>();
            foreach (GameObject gObj in m_tools)
            {
                tools.Add(gObj.GetComponent<ToolBoxItem>());
            }
            return tools;
        }
    }
}
