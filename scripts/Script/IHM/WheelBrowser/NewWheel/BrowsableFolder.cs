/*
 * Represents a file-system directory as a node of the browsing wheel. A constructor first checks
 * that the directory exists. It then records the directory's path and name, builds a multi-line
 * description and asks SearchWheelManager for the sprite. If the directory is missing, every
 * property stays null. Children are built on demand by TryToCreateChildrenAndGet, or at
 * construction when the list-taking constructor gets no children; files come first and
 * subdirectories after, and each subdirectory becomes another BrowsableFolder that carries the
 * same model-only filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class BrowsableFolder : IBrowsableGroup
    {
        public string                    BrowsableName           { get; private set; }
        public List<IBrowsableItem>      BrowsableChildren       { get; private set; }
        public string                    BrowsablePath           { get; private set; }
        public string                    BrowsableInformation    { get; private set; }
        public Sprite                    RepresentativeSprite    { get; private set; }
        public IBrowsableItem            BrowsableParent         { get; private set; }
        
        private DirectoryInfo      m_directoryInfo;
        /// <summary>
        /// When true, only files that match one of the supported 3D model formats become children,
        /// and the flag is passed down to every subfolder built by CreateChildren.
        /// </summary>
        private bool               m_onlyReadModels;

        public void ChangeImage(Image image)
        {
            image.sprite = RepresentativeSprite;
        }

        public void ChangeColorImage(Color color)
        {
        }

        public void TryToCreateInfo()
        {
            if (m_directoryInfo.Exists)
            {
                CreateInfoBasedOnDirectoryInfo(m_directoryInfo);
            }
            else
            {
                Debug.LogError("BrowsableFolder :: On creating info :: DirectoryInfo doesn't exist");
            }
        }

        public void InitializeSprite()
        {
            RepresentativeSprite = SearchWheelManager.Instance.GetSpriteAccordingToBrowsableType(this);
        }

        /// <summary>
        /// Children are built only while the list is null or empty, so a folder with no entries
        /// reads the directory again on every call. Returns null when no directory was stored.
        /// </summary>
        public List<IBrowsableItem> TryToCreateChildrenAndGet()
        {
            if (m_directoryInfo == null)
            {
                Debug.LogError("Trying to create children :: DirectoryInfo is null");
                return null;
            }
            
            if (BrowsableChildren.IsNullOrEmpty())
            {
                BrowsableChildren = CreateChildren(m_directoryInfo);
            }

            return BrowsableChildren;
        }

        public BrowsableFolder(DirectoryInfo directoryInfo, IBrowsableItem browsableParent, bool onlyReadModels = false)
        {
            InitializeMainValues(directoryInfo, browsableParent, onlyReadModels);
        }
        
        /// <summary>
        /// Used when the children are already known. This overload always leaves the model filter
        /// off, and if the directory is missing it returns before touching the children.
        /// </summary>
        public BrowsableFolder(DirectoryInfo directoryInfo, IBrowsableItem browsableParent, List<IBrowsableItem> browsableChildren)
        {
            if(!InitializeMainValues(directoryInfo, browsableParent))
            {
                return;
            }
            
            BrowsableChildren = browsableChildren.IsNullOrEmpty() ? CreateChildren(directoryInfo) : browsableChildren;
        }
        
        private bool InitializeMainValues(DirectoryInfo directoryInfo, IBrowsableItem browsableParent, bool onlyReadModels = false)
        {
            if (!directoryInfo.Exists)
            {
                Debug.LogError("On Creation of a BrowsableFolder :: no folder found at " + directoryInfo.FullName);
                return false;
            }
            
            m_directoryInfo    = directoryInfo;
            BrowsablePath      = directoryInfo.FullName;
            BrowsableName      = directoryInfo.Name;
            BrowsableParent    = browsableParent;
            m_onlyReadModels   = onlyReadModels;

            // The info is built after BrowsableName is set because the text reads it, and the
            // sprite comes last, once the item is fully described.
            TryToCreateInfo();
            InitializeSprite();
            
            return true;
        }

        private void CreateInfoBasedOnDirectoryInfo(DirectoryInfo directoryInfo)
        {
            // Parent?.Name yields null for a root directory, which concatenates as an empty
            // string. The two counts enumerate the whole directory listing each time the info is
            // built, and the labels are written in French.
            BrowsableInformation =
                "Dossier parent : " + directoryInfo.Parent?.Name 
                                    + "\nNom du dossier : " + BrowsableName 
                                    + "\nNombre de sous-dossier : " + directoryInfo.EnumerateDirectories().Count()
                                    + "\nNombre de sous-fichiers : " + directoryInfo.EnumerateFiles().Count()
                                    + "\nDate de création : " + directoryInfo.CreationTime
                                    + "\nDernière modification : " + directoryInfo.LastWriteTime;
        }

        private List<IBrowsableItem> CreateChildren(DirectoryInfo directoryInfo)
        {
            List<IBrowsableItem> browsableItems = new List<IBrowsableItem>();

            // Files are added before subdirectories, so the wheel lists them first.
            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                if (m_onlyReadModels)
                {
                    // Each supported format is tested with the file's Is extension, and a match
                    // adds a BrowsableFile whose parent is this folder.
                    foreach (string modelFormats in ExtensionUtil.Supported3DModelsFormats)
                    {
                        if(file.Is(modelFormats))
                        {
                            browsableItems.Add(new BrowsableFile(file, this));
                        }
                    }
                }
                else
                {
                    browsableItems.Add(new BrowsableFile(file, this));
                }
            }

            foreach (DirectoryInfo directory in directoryInfo.GetDirectories())
            {
                // Subfolders are constructed right away, but their own children are read only when
                // TryToCreateChildrenAndGet is called on them.
                browsableItems.Add(new BrowsableFolder(directory, this, m_onlyReadModels));
            }
            
            return browsableItems;
        }
    }
}
