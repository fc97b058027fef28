/*
 * Wraps one scene item, either a plain item or an RvDE item, as a leaf entry on the browsing
 * wheel. Each constructor stores the item and flags the RvDE case. It then sets the name, parent,
 * path, info text and sprite, in that order; the path comes before the info because the info text
 * embeds it. An RvDE item adds a disk path to its info and can report its first floor. A linked
 * scene object can be attached once and is used for hover highlighting.
 */
using System;
using System.Collections.Generic;
using Cryptlex;
using Script._3DModelDisplay;
using Script.BrowsingWheel;
using Script.Pov.IO;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class Browsable3dItem : IBrowsableItem
    {
        public string BrowsableName { get; private set; }
        public List<IBrowsableItem> BrowsableChildren { get; private set; }
        public string BrowsablePath { get; private set; }
        public string BrowsableInformation { get; private set; }
        public Sprite RepresentativeSprite { get; private set; }
        public IBrowsableItem BrowsableParent { get; private set; }

        /// <summary>
        /// Holds either kind of item. m_isRvDe records which constructor ran, so the RvDE casts
        /// below are valid.
        /// </summary>
        private VsBaseItem m_item;
        public VsBaseItem Item { get => m_item; }

        private GameObject m_worldRepresentation;
        public GameObject WorldRepresentation {
            get => m_worldRepresentation;
            // Only the first live object is kept, and later assignments are ignored. Under Unity's
            // null check a destroyed object counts as unset, so a new one can take its place.
            set 
            {
                if(m_worldRepresentation)
                    return;

                m_worldRepresentation = value;
            }
        }

        private bool m_isRvDe;

        public void ChangeImage(Image image)
        {
            image.sprite = RepresentativeSprite;
        }

        public void ChangeColorImage(Color color)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Chooses the info builder from the RvDE flag. Overloads are picked by static type, so
        /// passing m_item without the cast would always select the base-item version.
        /// </summary>
        public void TryToCreateInfo()
        {
            if (m_item != null)
            {
                if (m_isRvDe)
                {
                    CreateInfoBasedOnItem((RvDEItem)m_item);
                    return;
                }
                CreateInfoBasedOnItem(m_item);
                return;
            }

            Debug.LogError("Browsable3dItem :: On creating info :: Item is null");
        }

        public void InitializeSprite()
        {
            RepresentativeSprite = SearchWheelManager.Instance.GetSpriteAccordingToBrowsableType(this);
        }

        /// <summary>
        /// On null input the constructor logs an error and returns early, leaving the name, path,
        /// info and sprite unset.
        /// </summary>
        public Browsable3dItem(VsBaseItem vsBaseItem, IBrowsableItem browsableParent)
        {
            if (vsBaseItem == null)
            {
                Debug.LogError("On Creation of a BrowsableVSItem :: input vsBaseItem is null");
                return;
            }

            m_item = vsBaseItem;
            InitializeMainValues(m_item, browsableParent);
        }

        public Browsable3dItem(RvDEItem rvDeItem, IBrowsableItem browsableParent)
        {
            if (rvDeItem == null)
            {
                Debug.LogError("On Creation of a BrowsableRvDeItem :: input RvDeBaseItem is null");
                return;
            }

            m_item = rvDeItem;
            m_isRvDe = true;
            InitializeMainValues(m_item, browsableParent);
        }

        private void InitializeMainValues(VsBaseItem vsBaseItem, IBrowsableItem browsableParent)
        {
            BrowsableName = vsBaseItem.Name;
            BrowsableParent = browsableParent;
            // The path is set before TryToCreateInfo because both info texts include it.
            BrowsablePath = IBrowsableItem.GetPath(this, BrowsablePath);
            TryToCreateInfo();
            // An item entry is a leaf, so it has no child list.
            BrowsableChildren = null;
            // Looked up last, through SearchWheelManager.Instance, which must exist when the entry
            // is built.
            InitializeSprite();
        }

        private void CreateInfoBasedOnItem(RvDEItem item)
        {
            // Rich-text info with the parent group's disk path, the local path, the name and the
            // bounding-box center. A null box leaves the coordinates blank.
            BrowsableInformation = "<u>Chemin sur disque :</u> \n" + item.ParentGroup.getFilePath() +
                "\n\n<u>Chemin local :</u> \n" + BrowsablePath +
                "\n\n<u>Nom :</u> \n" + item.Name +
                "\n\n<u>Coordonnées :</u> \n" + (item.BB == null ? "" : item.BB.center());
        }

        private void CreateInfoBasedOnItem(VsBaseItem item)
        {
            BrowsableInformation = "<u>Chemin local :</u> \n" + BrowsablePath +
                "\n\n<u>Nom :</u> \n" + item.Name +
                "\n\n<u>Coordonnées :</u> \n" + (item.BB == null ? "" : item.BB.center());
        }

        public void DisplayMiniature(SearchWheelManager manager, Transform holder)
        {
            DisplayMiniatureBasedOnItem(m_item, manager, holder);
        }

        public GameObject DisplayMiniatureBasedOnItem(VsBaseItem item, SearchWheelManager manager, Transform holder)
        {
            return null;
        }

        public ProjectFloor GetFirstFloor()
        {
            if (m_isRvDe == false)
                return null;
            
            // Returns a floor only for an RvDE item with a non-empty floor list, taking the first
            // entry's ProjectFloor. Otherwise it returns null.
            if (m_item is RvDEItem _rvDe && _rvDe.FloorList.IsNullOrEmpty() == false)
                return _rvDe.FloorList[0].ProjectFloor;

            return null;
        }

        public void HighlightRealItem(Color color)
        {
            // Nothing happens until a live scene object has been linked.
            if (!m_worldRepresentation)
                return;

            // SendMessage asks every component on the linked object to run LockingHovered, and
            // raises no error if none has that method.
            m_worldRepresentation.SendMessage("LockingHovered", SendMessageOptions.DontRequireReceiver);
        }

        public RvBox GetBoundingBox()
        {
            return m_item.BB;
        }

        public VsBaseItem GetVsItem()
        {
            return (m_isRvDe) ? m_item as RvDEItem : m_item;
        }
    }
}
