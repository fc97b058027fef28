/*
 * Shows a BrowsableFolder's BrowsableName as a list entry and, when OpenFolder is triggered, hands
 * that folder back to the LibraryMenuUiBehaviour given in Initialize, which must therefore run
 * before OpenFolder.
 */
using Script.IHM.WheelBrowser.NewWheel;
using TMPro;
using UnityEngine;

namespace Script.IHM.Library3d
{
    public class LibraryFolderItemUiBehaviour : MonoBehaviour
    {
        private LibraryMenuUiBehaviour m_mainMenu;
        private BrowsableFolder m_directory;
        
        [SerializeField]
        private BoxCollider m_boxCollider;
        
        [SerializeField]
        private TMP_Text m_folderNameTMP;

        public void Initialize(BrowsableFolder directory, LibraryMenuUiBehaviour menuUiBehaviour)
        {
            m_folderNameTMP.text = directory.BrowsableName;
            m_directory = directory;
            m_mainMenu = menuUiBehaviour;
        }

        public void OpenFolder()
        {
            m_mainMenu.OpenFolder(m_directory);
        }
    }
}
