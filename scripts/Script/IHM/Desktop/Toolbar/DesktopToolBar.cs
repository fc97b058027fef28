using System.Collections.Generic;
using UnityEngine;

namespace Script.IHM.Desktop.Toolbar
{
    /// <summary>
    /// The desktop tool bar: one DesktopToolBarCell per tool item, the holder its overlay tools open
    /// in, and whether the mouse is over the bar or over one of its tool panels (the desktop pointer
    /// and hand then leave the scene alone).
    /// </summary>
    public class DesktopToolBar : MonoBehaviour
    {
        [SerializeField] private List<DesktopToolBarItem> m_toolbarItems = new List<DesktopToolBarItem>();
        [SerializeField] private GameObject m_overlayToolsHolder;
        [SerializeField] private GameObject m_desktopItemHolder;

        /// <summary>The cell whose tool is open, null when none is.</summary>
        public GameObject m_cellInstancied;

        /// <summary>The mouse is over a cell of the bar.</summary>
        public bool IsHovering { get; set; }

        /// <summary>The mouse is over (or drags) the panel of an open tool.</summary>
        public bool IsHoveringToolPanel { get; private set; }

        public void BeginToolPanelHovering() => IsHoveringToolPanel = true;

        public void EndToolPanelHovering() => IsHoveringToolPanel = false;

        public GameObject GetDesktopItemHolder() => m_desktopItemHolder;

        public void ActivateOverlayToolsHolder()
        {
            if (m_overlayToolsHolder) m_overlayToolsHolder.SetActive(true);
        }

        public void DeactivateOverlayToolsHolder()
        {
            if (m_overlayToolsHolder) m_overlayToolsHolder.SetActive(false);
        }

        public DesktopToolBarItem GetToolbarElementByName(string toolName)
        {
            return m_toolbarItems.Find(item => item.GetToolName() == toolName);
        }

        /// <summary>The component T of the tool that a cell of this bar opens, null if none has one.</summary>
        public T GetToolbarComponent<T>() where T : Component
        {
            foreach (DesktopToolBarItem item in m_toolbarItems)
            {
                DesktopToolBarCell cell = item.m_toolGameObject ? item.m_toolGameObject.GetComponent<DesktopToolBarCell>() : null;
                T component = cell && cell.m_instanceOfCell ? cell.m_instanceOfCell.GetComponentInChildren<T>(true) : null;
                if (component) return component;
            }
            return null;
        }

        /// <summary>Opens the named tool, as a click on its cell would, unless it is already open.</summary>
        public void SetDesktopCellActive(string toolName)
        {
            DesktopToolBarCell cell = GetCell(toolName);
            if (cell && !cell.m_instanceOfCell.activeInHierarchy) cell.ActivateGameObject();
        }

        /// <summary>Closes the named tool if it is open.</summary>
        public void SetDesktopCellInactive(string toolName)
        {
            DesktopToolBarCell cell = GetCell(toolName);
            if (cell && cell.m_instanceOfCell.activeSelf) cell.DeactivateToolInstance();
        }

        /// <summary>Gives a cell without a sprite the miniature of its tool item.</summary>
        public void RefreshToolBarCellSprite(DesktopToolBarCell cell)
        {
            DesktopToolBarItem item = m_toolbarItems.Find(i => i.m_toolGameObject == cell.gameObject);
            if (item != null) cell.RefreshSprite(item.m_toolMiniature);
        }

        private DesktopToolBarCell GetCell(string toolName)
        {
            DesktopToolBarItem item = GetToolbarElementByName(toolName);
            return item != null && item.m_toolGameObject ? item.m_toolGameObject.GetComponent<DesktopToolBarCell>() : null;
        }
    }
}
