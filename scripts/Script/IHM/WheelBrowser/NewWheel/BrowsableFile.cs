/*
 * Wraps a file on disk as a leaf entry on the browsing wheel. It uses the file's full path as the
 * entry path and its file name as the entry name. The constructor sets these, builds an info text
 * from file-system metadata and looks up a sprite. A missing file is logged, and the entry is left
 * empty.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class BrowsableFile : IBrowsableItem
    {
        public string BrowsableName { get; private set; }
        public List<IBrowsableItem> BrowsableChildren { get; private set; }
        public string BrowsablePath { get; private set; }
        public string BrowsableInformation { get; private set; }
        public Sprite RepresentativeSprite { get; private set; }
        public IBrowsableItem BrowsableParent { get; private set; }

        private FileInfo m_fileInfo;

        public void ChangeImage(Image image)
        {
            image.sprite = RepresentativeSprite;
        }

        public void ChangeColorImage(Color color)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Info is built only if the file exists at call time. Otherwise an error is logged and any
        /// earlier text stays.
        /// </summary>
        public void TryToCreateInfo()
        {
            if (m_fileInfo.Exists)
            {
                CreateInfoBasedOnFileInfo(m_fileInfo);
                return;
            }

            Debug.LogError("BrowsableFile :: On creating info :: FileInfo doesn't exist");
        }

        public void InitializeSprite()
        {
            RepresentativeSprite = SearchWheelManager.Instance.GetSpriteAccordingToBrowsableType(this);
        }

        public BrowsableFile(FileInfo fileInfo, IBrowsableItem browsableParent)
        {
            // A missing file stops construction early, so every property and the stored FileInfo
            // stay unset.
            if (!fileInfo.Exists)
            {
                Debug.LogError("On Creation of a BrowsableFile :: no file found at " + fileInfo.FullName);
                return;
            }

            m_fileInfo = fileInfo;
            // Unlike the scene entries, the path here is the file-system full path rather than one
            // built from parents.
            BrowsablePath = fileInfo.FullName;
            BrowsableName = fileInfo.Name;
            BrowsableParent = browsableParent;
            TryToCreateInfo();
            InitializeSprite();

            // A file is a leaf, so it has no child list.
            BrowsableChildren = null;
        }

        private void CreateInfoBasedOnFileInfo(FileInfo fileInfo)
        {
            // Plain-text info with the parent directory, the name, the size in bytes from Length,
            // and the creation and last-write times formatted by the current culture.
            BrowsableInformation = "Dossier parent : " + fileInfo.DirectoryName +
                "\nNom du fichier : " + BrowsableName + 
                "\nTaille du fichier : " + fileInfo.Length.ToString() + 
                "\nDate de création : " + fileInfo.CreationTime.ToString() +
                "\nDernière modification : " + fileInfo.LastWriteTime.ToString();
        }
    }
}
