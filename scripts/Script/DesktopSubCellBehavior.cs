/*
 * Drives one sub-cell in a toolbar cell's submenu. It holds the sub-cell's localized description
 * and sprite, tints its border to show selection, and shows or hides the shared tooltip when the
 * pointer enters or leaves. The owning DesktopToolBarCell fills in the description, sprite and
 * parent toolbar through the setters right after it instantiates the sub-cell.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Script
{
    public class DesktopSubCellBehavior : MonoBehaviour
    {
        #region public fields

        public bool m_invisibleCursor = false;
        public bool m_isActive = false;
        public LocalizationUtil.LocalizationSerializableTableKey m_subcellDescription;
        public Color m_borderColor = Color.green;
        public Sprite m_subcellSprite;

        #endregion

        protected Image m_borderImage;
        protected Image m_mainImage;
        protected Script.IHM.Desktop.Toolbar.DesktopToolBar m_parentToolBar;

        // Start is called before the first frame update
        protected virtual void Start()
        {
            if (!m_borderImage)
            {
                // This assumes the prefab's third child carries the border image.
                m_borderImage = gameObject.transform.GetChild(2).GetComponent<Image>();
            } 

            if(!m_mainImage)
            {
                m_mainImage = GetComponent<Image>();
            }
        }

        public void SetBorderActive(bool isActive)
        {
            if (!m_borderImage)
                return;

            if (isActive)
                m_borderImage.color = m_borderColor;
            else
                m_borderImage.color = Color.black;
        }

        public void SetDescription(LocalizationUtil.LocalizationSerializableTableKey newDescription)
        {
            m_subcellDescription = newDescription;
        }

        public void SetSprite(Sprite newSprite)
        {
            m_subcellSprite = newSprite;

            // SetSprite can run before Start, because the owning cell calls it right after
            // Instantiate, so the image is fetched lazily here as well.
            if(!m_mainImage)
            {
                m_mainImage = GetComponent<Image>();
            }

            m_mainImage.sprite = newSprite;
        }

        public void SetParentToolbar(Script.IHM.Desktop.Toolbar.DesktopToolBar toolBar)
        {
            m_parentToolBar = toolBar;
        }

        public virtual void OnMouseEnterCell()
        {
            // The tooltip is parented to the sub-cell's grandparent, which the tooltip uses as the
            // space for converting mouse positions into local coordinates.
            CanvasToolTip.Instance.ShowLocalizedToolTip(transform.parent.parent, m_subcellDescription.TableName, m_subcellDescription.KeyName);
        }

        public virtual void OnMouseExitCell()
        {
            CanvasToolTip.Instance.HideToolTip();
        }

    }

}
