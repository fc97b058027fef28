/*
 * Builds the import menu's entries for files on disk. DocumentStruct carries a path and a type,
 * and ImportedDocumentVignette stores it as its TargetObject. The vignette shows one icon per type
 * with the file name as its label, and hands selection to the ImportMenuBehaviour given through
 * SetMenu. Deleting an entry removes the path from FileLoaderManager's per-type list, deletes the
 * file, clears the menu's visualization tab for that name and asks the vignette manager to drop
 * the entry. SetMenu has to run before ConfirmDeleteTarget, which calls the menu.
 */
using System.IO;
using Script.General.Managers;
using Script.IHM.Desktop;
using Script.Interfaces;
using Script.Vignettes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Tools.Import
{
    public struct DocumentStruct : IItemVignettable
    {
        public string FileName
        {
            get
            {
                // Splits on the platform separator and keeps the last piece. For example,
                // "a/b/c.pdf" with '/' gives "c.pdf", and a path with no separator is returned
                // whole.
                string[] parts = FilePath.Split(Path.DirectorySeparatorChar);
                return parts[parts.Length - 1];
            }
        }
        public string FilePath;
        public DocumentType Type;
    }

    public class ImportedDocumentVignette : SelectableViewportVignette
    {
        [SerializeField]
        private BaseTooltip m_baseTooltip;
        
        [SerializeField]
        private VRButton m_selectButton;

        [SerializeField] private GameObject m_pdfIcon;
        [SerializeField] private GameObject m_imageIcon;
        [SerializeField] private GameObject m_videoIcon;
        [SerializeField] private GameObject m_soundIcon;
        
        public DocumentStruct Document 
        {
            // Unboxes TargetObject, so it must hold a DocumentStruct. Each get returns a copy of
            // the stored struct.
            get => (DocumentStruct)TargetObject;
            set => TargetObject = value;
        }
        
        protected ImportMenuBehaviour m_menuImport => (ImportMenuBehaviour)Menu;
        
        public void InitializeDocument(DocumentStruct newDoc)
        {
            Document = newDoc;
            
            // All icons are cleared and the button re-enabled first, so a reused vignette shows
            // only the new type's icon. Sound is the only type that leaves the select button
            // non-interactable.
            m_pdfIcon.SetActive(false);
            m_imageIcon.SetActive(false);
            m_videoIcon.SetActive(false);
            m_soundIcon.SetActive(false);
            m_selectButton.interactable = true;
            
            switch (Document.Type)
            {
                case DocumentType.Image:
                    m_imageIcon.SetActive(true);
                    break;
                case DocumentType.Pdf:
                    m_pdfIcon.SetActive(true);
                    break;
                case DocumentType.Video:
                    m_videoIcon.SetActive(true);
                    break;
                case DocumentType.Sound:
                    m_soundIcon.SetActive(true);
                    m_selectButton.interactable = false;
                    break;
            }
            
            SetEllipsis();
            if (m_baseTooltip)
                m_baseTooltip.SetFallbackText(Document.FilePath);
        }

        public string GetPath()
        {
            return Document.FilePath;
        }
        
        private void SetEllipsis()
        {
            string labelName = Document.FilePath;
            // Splits on a backslash only, whatever the platform: "C:\docs\a.png" gives "a.png",
            // and a path with no backslash stays whole.
            labelName = labelName.Substring(Document.FilePath.LastIndexOf('\\') + 1, Document.FilePath.Length-Document.FilePath.LastIndexOf('\\')-1);
            SetLabelName(labelName);
        }

        public string GetName()
        {
            // Returns the displayed label, which is the file name cut out by SetEllipsis.
            return m_labelVignetteNameToDisplay.text;
        }

        public void SetMenu(ImportMenuBehaviour newMenu)
        {
            Menu = newMenu;
        }

        public void DisplayOnDesktop()
        {
            // Does nothing when no menu has been set.
            m_menuImport?.SelectDocument(this);
        }

        public void OnHoverBegin()
        {
            CanvasToolTip.Instance.ShowTooltip(transform, Document.FilePath);
        }
        
        public void OnHoverEnd()
        {
            CanvasToolTip.Instance.HideToolTip();
        }

        public override void ConfirmDeleteTarget()
        {
             // The path is dropped from the matching imported list whether or not the file still
             // exists on disk.
             switch (Document.Type)
                               {
                                   case DocumentType.Pdf:
                                       FileLoaderManager.Instance.ImportedPdfPath.Remove(Document.FilePath);
                                       break;
               
                                   case DocumentType.Image:
                                       FileLoaderManager.Instance.ImportedImagesPath.Remove(Document.FilePath);
                                       break;
               
                                   case DocumentType.Video:
                                       FileLoaderManager.Instance.ImportedVideoPath.Remove(Document.FilePath);
                                       break;
               
                                   case DocumentType.Sound:
                                       FileLoaderManager.Instance.ImportedSoundPath.Remove(Document.FilePath);
                                       break;
                                   
                               }
               
                               // ImportListUpdated fires only when a file was actually deleted. A
                               // path whose file was already missing is removed from its list
                               // without that notification.
                               if (File.Exists(Document.FilePath))
                               {
                                   File.Delete(Document.FilePath);
               
                                   FileLoaderManager.ImportListUpdated?.Invoke();
                               }
                               
                               // The visualization tab is matched by file name, not by full path.
                               m_menuImport.CleanVisualizationTab(Document.FileName);
                               GlobalManager.Instance.VignetteGestionManager.DeleteImportedDocumentVignette(this);
        }

        public override bool EyeIconStatusIsDisplayed()
        {
            Debug.LogError("[ImportedDocumentVignette : EyeIconStatusIsDisplayed] : Method not implemented because eye icons doesnt exist, this method should never be used, why are you using it ? "); return true;
        }

        public override void ForceToggleTargetVisibility(bool b)
        { 
            Debug.LogError("[ImportedDocumentVignette : ForceToggleTargetVisibility] : Method not implemented because eye icons doesnt exist, this method should never be used, why are you using it ? ");
        }
    }
}
