/*
 * Serializable description of one toolbar tool: its miniature, name, description table and key,
 * and its submenu sprites, descriptions and trigger delegates. When the item is bound to a cell
 * object through m_toolGameObject, each setter stores the value here and forwards it to that
 * object's DesktopToolBarCell. This keeps the item and the cell holding the same values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Script
{
    /// <summary>
    /// se sert de l'écran;  au moment ou il est visible pour instancier les elements visuelles de la cellule
    /// </summary>
    [System.Serializable, ExecuteAlways]
    public class DesktopToolBarItem
    {
        [SerializeField] public Sprite m_toolMiniature;
        [SerializeField] public bool m_canLoadMultipleInstances = false;
        [SerializeField] public string m_toolName;
        [SerializeField] public string m_toolDescriptionTableName;
        [SerializeField] public string m_toolDescriptionTableKey;

        [SerializeField]
        public List<Sprite> m_subMenuSprites;
        [SerializeField]
        public List<LocalizationUtil.LocalizationSerializableTableKey> m_subMenuDescription;
        [SerializeField]
        public List<EventTrigger.Entry> m_toolDelegates;

        /// <summary>
        /// The table, name and sprite setters skip forwarding when this is unset, while the three
        /// list setters forward unconditionally.
        /// </summary>
        public GameObject m_toolGameObject;

        /// <summary>
        /// change l'image de la cellule
        /// </summary>
        private void SetupToolMiniature()
        {
            if (m_toolGameObject)
            {
                // Pushes the stored miniature unchanged, whereas SetupToolSprite replaces it
                // first.
                m_toolGameObject.GetComponent<DesktopToolBarCell>().SetSpriteInCell(m_toolMiniature);
            } 
        }

        /// <summary>
        /// change l'image de la cellule
        /// </summary>
        /// <param name="newSprite">nouvelle image</param>
        private void SetupToolSprite(Sprite newSprite)
        {
            if (m_toolGameObject)
            {
                // The new sprite is stored only when a cell object exists, so without one the item
                // keeps its old miniature.
                m_toolMiniature = newSprite;
                m_toolGameObject.GetComponent<DesktopToolBarCell>().SetSpriteInCell(m_toolMiniature);
            }
        }

        public string GetToolName()
        {
            return m_toolName;
        }

        public void SetTableKey(string newKey)
        {
            m_toolDescriptionTableKey = newKey;

            if (!m_toolGameObject)
                return;

            m_toolGameObject.GetComponent<DesktopToolBarCell>().SetTableKey(m_toolDescriptionTableKey);
        }

        public void SetTableName(string newTable)
        {
            m_toolDescriptionTableName = newTable;

            if (!m_toolGameObject)
                return;

            m_toolGameObject.GetComponent<DesktopToolBarCell>().SetTableName(m_toolDescriptionTableName);
        }

        public void SetDelegateList(List<EventTrigger.Entry> newList)
        {
            m_toolDelegates = newList;
            // The new list reaches the sub-cells only if the cell has not built them yet, because
            // CreateSubCells skips when sub-cells already exist.
            m_toolGameObject.GetComponent<DesktopToolBarCell>().SetDelegateList(m_toolDelegates);
        }

        public void SetSubMenuSprites(List<Sprite> newList)
        {
            m_subMenuSprites = newList;
            // Sprites are paired with delegates by index, so sprite i goes to sub-cell i.
            m_toolGameObject.GetComponent<DesktopToolBarCell>().SetSpriteList(m_subMenuSprites);
        }

        public void SetDelegateDescription(List<LocalizationUtil.LocalizationSerializableTableKey> newList)
        {
            m_subMenuDescription = newList;
            // Descriptions use the same index pairing; any sub-cell beyond the end of this list
            // keeps no description.
            m_toolGameObject.GetComponent<DesktopToolBarCell>().SetDescriptionList(m_subMenuDescription);
        }

        public void SetToolName(string newToolName)
        {
            m_toolName = newToolName;

            if (m_toolGameObject)
            {
                m_toolGameObject.GetComponent<DesktopToolBarCell>().SetToolName(newToolName);
            }

        }
    }
}
