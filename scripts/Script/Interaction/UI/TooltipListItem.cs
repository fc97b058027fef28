/*
 * Row of a collapsible tooltip list. It shows either an underlined title or a grey key/value pair,
 * and can show or hide a list of child rows with expand and reduce buttons. Children are
 * registered through AddItemToChildren or AddItemsToChildren, and are expected to carry a
 * TooltipListItem so that collapsing recurses through them.
 */
using System.Collections.Generic;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using VS.Util;

namespace Script.Interaction.UI
{
    public class TooltipListItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_mainText;
        [SerializeField] private GameObject m_keyValueHolder;
        [SerializeField] private TextMeshProUGUI m_keyText;
        [SerializeField] private TextMeshProUGUI m_valueText;
        [SerializeField] private GameObject m_expandButton;
        [SerializeField] private GameObject m_reduceButton;
        [SerializeField] private SizeFitterThroughChildren m_sizeFitterThroughChildren;
        private List<GameObject> m_listChildren = new List<GameObject>();

        public void ExpandList()
        {
            m_expandButton.SetActive(false);
            m_reduceButton.SetActive(true);

            foreach (var child in m_listChildren)
            {
                child.SetActive(true);
            }
        }

        /// <summary>
        /// Shows the expand button and turns off the size fitter; SetText(key, value) turns it back
        /// on.
        /// </summary>
        public void HasMoreInformation()
        {
            m_expandButton.SetActive(true);
            m_sizeFitterThroughChildren.enabled = false;
        }

        public void SetText(string text)
        {
            m_mainText.text = "<b><u>" + text + "</u></b>";
        }

        public void SetSubTitle(string text)
        {
            m_mainText.text = "<color=\"grey\"><b><u>"  + text + "</u></b></color>";
        }
        
        /// <summary>
        /// Hides the main text and switches the row to its key/value layout.
        /// </summary>
        public void SetText(string key, string value)
        {
            m_sizeFitterThroughChildren.enabled = true;
            m_mainText.gameObject.SetActive(false);
            m_keyValueHolder.SetActive(true);
            m_keyText.gameObject.SetActive(true);
            m_valueText.gameObject.SetActive(true);

            m_keyText.text = "<color=\"grey\"><b>" + key + "</b></color>";
            m_valueText.text = "<color=\"grey\"><i>" + value +  "</i></color>";
        }

        /// <summary>
        /// With no children the buttons are left as they are. Otherwise each child collapses its
        /// own children first, so reopening a row shows its direct children folded.
        /// </summary>
        public void ReduceList()
        {
            if (m_listChildren.IsNullOrEmpty())
            {
                return;
            }
            m_reduceButton.SetActive(false);
            m_expandButton.SetActive(true);
            
            foreach (var child in m_listChildren)
            {
                child.GetComponent<TooltipListItem>().ReduceList();
                child.SetActive(false);
            }
        }

        public void AddItemsToChildren(List<GameObject> items)
        {
            m_listChildren.AddRange(items);
        }

        public void AddItemToChildren(GameObject item)
        {
            m_listChildren.Add(item);
        }
    }
}
