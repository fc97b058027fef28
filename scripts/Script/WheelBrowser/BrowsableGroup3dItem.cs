/*
 * Represents an RvDE item group, optionally paired with an imported item, as a group entry on the
 * browsing wheel. The constructor stores both, sets the name, parent and path, then builds the
 * info text and sprite. The path is set first because the info text includes it. The info shows
 * the group's disk path when a group is stored, and the imported item's file path otherwise.
 */
using System;
using System.Collections.Generic;
using Cryptlex;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.BrowsingWheel;
using Script.Pov;
using UnityEngine;
using UnityEngine.UI;
using VS.Util;

namespace Script.WheelBrowser
{
    /// <summary>
    /// Browsable 3d Item representation of RvDeItemGroup (left menu)
    /// Wheel section Path :
    ///     - CreateFromDirectory
    ///     - CreateFromRv
    ///     - CreateFromSceneRoot
    /// </summary>
    public class BrowsableGroup3dItem : IBrowsableGroup
    {
        //Information from Rv// file
        public string BrowsableName { get; private set; }
        public List<IBrowsableItem> BrowsableChildren { get; private set; }
        public string BrowsablePath { get; private set; }
        public string BrowsableInformation { get; private set; }
        public Sprite RepresentativeSprite { get; private set; }
        public IBrowsableItem BrowsableParent { get; private set; }

        //Representation in particular if it exists
        private RvDEItemGroup m_rvDeGroup;
        /// <summary>
        /// Optional. The group is required, and this item's file path is used for info only when no
        /// group is stored.
        /// </summary>
        private VsImportItem m_vsImportItem;

        public void ChangeImage(Image image)
        {
            image.sprite = RepresentativeSprite;
        }

        public void ChangeColorImage(Color color)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Group info takes priority over the imported item's info. If neither is stored, an error
        /// is logged and the info stays unset.
        /// </summary>
        public void TryToCreateInfo()
        {
            if (m_rvDeGroup != null)
            {
                CreateInfoBasedOnGroup(m_rvDeGroup);
                return;
            }
            if (m_vsImportItem != null)
            {
                CreateInfoBasedOnGroup(m_vsImportItem);
                return;
            }

            Debug.LogError("BrowsableGroup3dItem :: On creating info :: RvDEItemGroup is null");
        }

        public void InitializeSprite()
        {
            RepresentativeSprite = SearchWheelManager.Instance.GetSpriteAccordingToBrowsableType(this);
        }

        public List<IBrowsableItem> TryToCreateChildrenAndGet()
        {
            return null;
        }

        public BrowsableGroup3dItem(RvDEItemGroup rvDeGroup, IBrowsableItem browsableParent, VsImportItem importItem)
        {
            InitializeMainValues(rvDeGroup, browsableParent, importItem);
        }

        private bool InitializeMainValues(RvDEItemGroup rvDeGroup, IBrowsableItem browsableParent, VsImportItem importItem)
        {
            // A null group logs an error and returns before anything is stored, so the import item
            // and every property stay unset.
            if (rvDeGroup == null)
            {
                Debug.LogError("On Creation of a BrowsableItemGroup :: input RvDEItemGroup is null");
                return false;
            }

            m_rvDeGroup = rvDeGroup;
            m_vsImportItem = importItem;
            BrowsableName = rvDeGroup.Name;
            BrowsableParent = browsableParent;
            // The path is set before TryToCreateInfo because both info texts include it.
            BrowsablePath = IBrowsableItem.GetPath(this, BrowsablePath);
            TryToCreateInfo();
            InitializeSprite();

            return true;
        }

        private void CreateInfoBasedOnGroup(RvDEItemGroup group)
        {
            // Rich-text info with the disk path from the group's file, the local path and the
            // folder name.
            BrowsableInformation = "<u>Chemin sur le disque :</u> \n" + group.getFilePath() +
                "\n\n<u>Chemin local :</u> \n" + BrowsablePath +
                "\n\n<u>Nom du dossier :</u> \n" + BrowsableName;
        }

        private void CreateInfoBasedOnGroup(VsImportItem group)
        {
            // Same layout as the group version, but the disk path comes from the imported item's
            // FilePath.
            BrowsableInformation = "<u>Chemin sur le disque :</u> \n" + group.FilePath +
                "\n\n<u>Chemin local :</u> \n" + BrowsablePath +
                "\n\n<u>Nom du dossier :</u> \n" + BrowsableName;
        }
    }
}
