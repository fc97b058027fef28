/*
 * Imports PDF, image, video and sound files, lists them as vignettes, shows a selected one in a
 * matching viewer and turns it into an annotation placed in front of the headset. Paths picked in
 * a world-space or overlay file browser are written into the input field, separated by semicolons;
 * ImportDocument then copies each file into the session's imported-documents folder and asks
 * VignetteGestionManager for a vignette. The manager's change events drive RefreshList and
 * RefreshAnnotationImportedImageList, which rebuild this menu's clones of the manager's vignettes.
 * A static event reaches every instance when a file's viewer must close, and a static list holds
 * annotations for all instances.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine.Events;
using UnityEngine;
using SimpleFileBrowser;
using TMPro;
using UnityEngine.UI;
using Script.Util;
using VS;
using Object = UnityEngine.Object;
using UnityEngine.EventSystems;
using Components.MultiChoices;
using Script.Tools.Annotation;
using Script.General.Managers;
using Script.IHM;
using Script.IHM.SimpleFileBrowser;
using Script.AbstractClasses;
using System.IO;
using Sirenix.Utilities;
using System.Text;

namespace Script.Tools.Import
{
    using FileBrowser = global::SimpleFileBrowser.FileBrowser;
    public class ImportMenuBehaviour : MenuVignettable
    {
        // Class variables
        private static string ANNOTATION_IMAGE_PATH; // Path shared for image annotaions for the project

        /// <summary>
        /// Parent under which RefreshList instantiates the clones of imported document vignettes.
        /// </summary>
        [SerializeField]
        private Transform m_contentParentTransform; // Transform container for pdfs

        /// <summary>
        /// Parent for the annotation vignette clones built by RefreshAnnotationImportedImageList
        /// and CreateAnnotationImportedImageListItem.
        /// </summary>
        [SerializeField]
        private Transform m_gestionTransform;

        // Path where to import your pdf
        [SerializeField]
        private TMP_InputField m_inputField;

        // Prefab of a pdf button
        [SerializeField]
        private GameObject m_pdfItem;

        // Prefab of a video button
        [SerializeField]
        private GameObject m_videoItem;

        // Prefab of a image button
        [SerializeField]
        private GameObject m_imageItem;

        /// <summary>
        /// Tab navigated to by SelectPdf, SelectVideo and SelectImage before one of the three
        /// viewers is shown.
        /// </summary>
        [SerializeField]
        private GameObject m_visualisationUI;

        /// <summary>
        /// Tab navigated to once CreateAnnotationFromImportedDocument has spawned an annotation.
        /// </summary>
        [SerializeField]
        private GameObject m_gestionUI;

        /// <summary>
        /// Its CurrentDisplayedMenu decides which MultiChoicesBehaviour the property below returns,
        /// so tab navigation changes it.
        /// </summary>
        [SerializeField]
        private MenuWithTabsGenerator m_menuWithTabsGenerator;

        //We store here a reference of all pdf and video prefab
        private List<GameObject> m_instancedPdf = new ();

        /// <summary>
        /// The three viewers are kept mutually exclusive: each Select method enables one and
        /// disables the other two, and clearing the selection disables all three.
        /// </summary>
        [SerializeField]
        private GameObject m_pdfViewerVR;
        [SerializeField]
        private GameObject m_videoViewerVR;
        [SerializeField]
        private GameObject m_imageViewerVR;

        /// <summary>
        /// Together with m_instancedPdf, these hold the clones RefreshList sorts by document type;
        /// they are destroyed and refilled on every refresh, and the ToggleAll methods walk them to
        /// apply visibility.
        /// </summary>
        private List<GameObject> m_instancedVideo = new();
        private List<GameObject> m_instancedImages = new();
        private List<GameObject> m_instancedSounds = new();

        /// <summary>
        /// Last vignette passed to SelectDocument, or null after the selection is cleared;
        /// CreateAnnotationFromImportedDocument and CleanVisualizationTabAction read it.
        /// </summary>
        private ImportedDocumentVignette m_selectedDocumentVignette;

        /// <summary>
        /// Each toggle's isOn decides whether one document type's clones are active, both at the
        /// end of RefreshList and in the matching ToggleAll method.
        /// </summary>
        [SerializeField]
        private Toggle m_toggleAllFiles;

        [SerializeField]
        private Toggle m_toggleAllImages;
        [SerializeField]
        private Toggle m_toggleAllVideos;
        [SerializeField]
        private Toggle m_toggleAllSounds;

        /// <summary>
        /// Tab shown again when SelectDocument receives null.
        /// </summary>
        [SerializeField]
        private Transform m_fileBrowserParent;

        /// <summary>
        /// Prefab cloned by CreateAnnotationImportedImageListItem for a single new annotation
        /// entry.
        /// </summary>
        [SerializeField]
        private GameObject m_worldImageItem;

        /// <summary>
        /// Holds whichever browser instance, world or overlay, is currently open;
        /// ResetImportPanelToStandardUse destroys it.
        /// </summary>
        private GameObject m_instanceOfWorldFileBrowser;

        /// <summary>
        /// Static, so CleanVisualizationTab raised on any instance runs CleanVisualizationTabAction
        /// on every instance subscribed in Awake.
        /// </summary>
        private static UnityAction<string> OnCleanedVisualization;

        /// <summary>
        /// Annotation vignette clones under m_gestionTransform; RefreshAnnotationImportedImageList
        /// destroys and rebuilds them all, including entries added one at a time by
        /// CreateAnnotationImportedImageListItem.
        /// </summary>
        private List<GameObject> m_annotationImportedImageItemList = new List<GameObject>();

        /// <summary>
        /// Annotations shared by every instance; filled by CreateAnnotationFromImportedDocument and
        /// AddAnnotationImported, and emptied item by item through RemoveAnnotationImported.
        /// </summary>
        private static List<AnnotationImportedDocument> s_listAnnotationImportedDocument = new List<AnnotationImportedDocument>();

        protected override MultiChoicesBehaviour MultiChoicesBehaviour
        {
            get
            {
                // Looked up on whichever tab is displayed at each read, so two reads can return
                // different components, or null when that tab has none; the refresh methods check
                // for null before using it.
                return m_menuWithTabsGenerator.CurrentDisplayedMenu.gameObject.GetComponent<MultiChoicesBehaviour>();
            }
        }

        // Other accessor
        public string[] ParamFilters
        {
            // These accessors return ExtensionUtil's arrays as they are; InitializeFileBrowser
            // lists its extensions itself rather than reading them.
            get { return ExtensionUtil.ImportedDocumentsFormats; }
        }
        public string[] ImageFilters
        {
            get { return ExtensionUtil.ImportedImageFormats; }
        }

        public string[] FileFilters
        {
            get { return ExtensionUtil.ImportedFileFormats; }
        }

        public string[] VideoFilters
        {
            get { return ExtensionUtil.ImportedVideoFormats; }
        }
        // Class functions
        private void Awake()
        {
            // We pursue the intialization of VignetteGestionManager, while some other element use it extensively in the Awake - which is not frame stable. (we goal Start())
            ANNOTATION_IMAGE_PATH = Path.Combine(Application.dataPath, "StreamingAssets", "Images Annotations");

            // The static ANNOTATION_IMAGE_PATH above is written by every instance's Awake with the
            // same value. These handlers are subscribed here and removed in OnDestroy, not tied to
            // OnEnable and OnDisable, so a disabled menu still rebuilds its lists when the
            // manager's collections change.
            VignetteGestionManager.OnChangeToListImportedDocument += RefreshList;
            VignetteGestionManager.OnChangeToListAnnotationImportedDocument += RefreshAnnotationImportedImageList;
            OnCleanedVisualization += CleanVisualizationTabAction;
        }


        void Start()
        {
            // Unity calls OnEnable before Start, so on the first activation the list is built
            // twice in a row; later re-enables go through OnEnable only.
            RefreshList();
        }

        private void OnEnable()
        {
            RefreshList();
            // Each re-enable rebuilds both lists from the manager's current state.
            RefreshAnnotationImportedImageList();
        }


        void OnDestroy()
        {
            // Mirrors the three subscriptions made in Awake; the static OnCleanedVisualization
            // would otherwise keep a delegate to this destroyed instance.
            VignetteGestionManager.OnChangeToListAnnotationImportedDocument -= RefreshAnnotationImportedImageList;
            VignetteGestionManager.OnChangeToListImportedDocument -= RefreshList;
            OnCleanedVisualization -= CleanVisualizationTabAction;
        }

        public void RefreshList()
        {
            // Old clones are removed first; Unity's Destroy takes effect at the end of the frame,
            // so old and new clones share the parent until then.
            foreach (GameObject pdf in m_instancedPdf)
            {
                Destroy(pdf);
            }
            m_instancedPdf.Clear();

            foreach (GameObject image in m_instancedImages)
            {
                Destroy(image);
            }
            m_instancedImages.Clear();

            foreach (GameObject video in m_instancedVideo)
            {
                Destroy(video);
            }
            m_instancedVideo.Clear();

            foreach (GameObject sound in m_instancedSounds)
            {
                Destroy(sound);
            }
            m_instancedSounds.Clear();

            // Each pool vignette from the manager is cloned under m_contentParentTransform; the
            // clone gets the pool's Document, this menu as Menu and the pool original as
            // RefInPool.
            foreach (ImportedDocumentVignette vignette in GlobalManager.Instance.VignetteGestionManager.GetListImportedDocumentVignettes())
            {
                GameObject go = Instantiate(vignette.gameObject, m_contentParentTransform);
                ImportedDocumentVignette itemVignette = go.GetComponent<ImportedDocumentVignette>();
                itemVignette.Document = vignette.Document;
                itemVignette.Menu = this;
                itemVignette.RefInPool = vignette;
                // Checkboxes follow the current tab's multiple-selection state; when that tab has
                // no MultiChoicesBehaviour, the clone's checkbox is left as the prefab set it.
                if (MultiChoicesBehaviour != null)
                {
                    itemVignette.DisplayCheckBox(MultiChoicesBehaviour.isMultipleSelectionActive);
                }
                
                switch (itemVignette.Document.Type)
                {
                    case DocumentType.Pdf:
                        m_instancedPdf.Add(go);
                        break;
                    case DocumentType.Image:
                        m_instancedImages.Add(go);
                        break;
                    case DocumentType.Video:
                        m_instancedVideo.Add(go);
                        break;
                    case DocumentType.Sound:
                        m_instancedSounds.Add(go);
                        break;
                    default:
                        break;
                }
            }

            // Visibility is applied after all clones exist, from the four toggles; for example,
            // with m_toggleAllImages off, every new image clone starts inactive.
            foreach (GameObject pdf in m_instancedPdf)
            {
                pdf.SetActive(m_toggleAllFiles.isOn);
            }
            foreach (GameObject images in m_instancedImages)
            {
                images.SetActive(m_toggleAllImages.isOn);
            }
            foreach (GameObject videos in m_instancedVideo)
            {
                videos.SetActive(m_toggleAllVideos.isOn);
            }
            foreach (GameObject sound in m_instancedSounds)
            {
                sound.SetActive(m_toggleAllSounds.isOn);
            }
        }

        public void RefreshAnnotationImportedImageList()
        {
            // Same destroy-then-clone pattern as RefreshList, but without type sorting or
            // visibility toggles, and each clone copies the pool's TargetObject.
            foreach (GameObject go in m_annotationImportedImageItemList)
            {
                Destroy(go);
            }
            m_annotationImportedImageItemList.Clear();
            foreach (AnnotationImportedDocumentVignette imageVignette in GlobalManager.Instance.VignetteGestionManager.GetListAnnotationImportedDocumentVignettes())
            {
                GameObject go = Instantiate(imageVignette.gameObject, m_gestionTransform);
                AnnotationImportedDocumentVignette imageItemVignette = go.GetComponent<AnnotationImportedDocumentVignette>();
                imageItemVignette.Menu = this;
                imageItemVignette.RefInPool = imageVignette;
                imageItemVignette.TargetObject = imageVignette.TargetObject;
                if (MultiChoicesBehaviour != null)
                {
                    imageItemVignette.DisplayCheckBox(MultiChoicesBehaviour.isMultipleSelectionActive);
                }
                m_annotationImportedImageItemList.Add(go);
            }
        }

        public void CreatePdfGroup(string pdfName)
        {
            // The four Create…Group methods differ only in DocumentType and in which
            // FileLoaderManager path list they update.
            DocumentStruct document = new()
            {
                FilePath = pdfName,
                Type = DocumentType.Pdf
            };

            // The vignette request is made on every call, whereas the path is appended below only
            // when the list does not already hold it.
            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportDocument, this, document);

            if (!FileLoaderManager.Instance.ImportedPdfPath.Contains(pdfName))
            {
                FileLoaderManager.Instance.ImportedPdfPath.Add(pdfName);
            }
        }

        public void CreateVideoGroup(string videoName)
        {
            DocumentStruct document = new()
            {
                FilePath = videoName,
                Type = DocumentType.Video
            };

            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportDocument, this, document);

            if (!FileLoaderManager.Instance.ImportedVideoPath.Contains(videoName))
            {
                FileLoaderManager.Instance.ImportedVideoPath.Add(videoName);
            }
        }

        public void CreateImageGroup(string imageName)
        {
            DocumentStruct document = new()
            {
                FilePath = imageName,
                Type = DocumentType.Image
            };

            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportDocument, this, document);

            if (!FileLoaderManager.Instance.ImportedImagesPath.Contains(imageName))
            {
                FileLoaderManager.Instance.ImportedImagesPath.Add(imageName);
            }
        }

        public void CreateSoundGroup(string soundPath)
        {
            DocumentStruct document = new()
            {
                FilePath = soundPath,
                Type = DocumentType.Sound
            };

            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportDocument, this, document);

            if (!FileLoaderManager.Instance.ImportedSoundPath.Contains(soundPath))
            {
                FileLoaderManager.Instance.ImportedSoundPath.Add(soundPath);
            }
        }

        public void TryImportPDFFromPath()
        {
            // The extension test takes the last four characters, lowercased: "C:\docs\Plan.PDF"
            // gives ".pdf" and passes. A two-character text gives Math.Max(0, -2) = 0 and is
            // compared whole, so Substring never gets a negative index.
            if (File.Exists(m_inputField.text) && m_inputField.text.Substring(Math.Max(0, m_inputField.text.Length - 4)).ToLower() == ".pdf")
            {
                // A path already in ImportedPdfPath is refused the same way as a missing file, by
                // replacing the field text with "FAILED".
                if (FileLoaderManager.Instance.ImportedPdfPath.Contains(m_inputField.text))
                {
                    m_inputField.text = "FAILED";
                    return;
                }
                this.CreatePdfGroup(m_inputField.text);
            }
            else
            {
                m_inputField.text = "FAILED";
            }
        }

        public void SelectDocument(ImportedDocumentVignette documentVignette)
        {
            m_selectedDocumentVignette = documentVignette;
            // Null clears the view: navigation goes back to the file-browser tab and all three
            // viewers are hidden.
            if (m_selectedDocumentVignette == null)
            {
                m_menuWithTabsGenerator.Navigate(m_fileBrowserParent.gameObject);
                m_pdfViewerVR.SetActive(false);
                m_videoViewerVR.SetActive(false);
                m_imageViewerVR.SetActive(false);
                return;
            }

            switch (m_selectedDocumentVignette.Document.Type)
            {
                case DocumentType.Pdf:
                    SelectPdf(m_selectedDocumentVignette.GetPath(), m_selectedDocumentVignette.GetName());
                    break;
                case DocumentType.Image:
                    SelectImage(m_selectedDocumentVignette.GetPath(), m_selectedDocumentVignette.GetName());
                    break;
                case DocumentType.Video:
                    SelectVideo(m_selectedDocumentVignette.GetPath(), m_selectedDocumentVignette.GetName());
                    break;
                // Sound documents have no viewer here, so the selection is stored but the tab and
                // viewers stay as they were.
                case DocumentType.Sound:
                    break;
            }
        }

        private void CleanVisualizationTabAction(string fileName)
        {
            //Ce bout de code permet d'éviter une faille dans l'outil.
            if (m_selectedDocumentVignette != null)
            {
                // File names are compared, not vignette references, so any instance whose selected
                // document has the given name returns to the file-browser tab.
                if (m_selectedDocumentVignette.GetName() == fileName)
                {
                    SelectDocument(null);
                }
            }
        }

        public void CleanVisualizationTab(string fileName)
        {
            // Goes through the static event instead of calling CleanVisualizationTabAction
            // directly, so every subscribed menu instance checks its own selection.
            OnCleanedVisualization?.Invoke(fileName);
        }

        public void SelectPdf(string path, string pdfName)
        {
            m_menuWithTabsGenerator.Navigate(m_visualisationUI);
            m_pdfViewerVR.SetActive(true);
            m_videoViewerVR.SetActive(false);
            m_imageViewerVR.SetActive(false);

            // Viewer setup order: load the file, set the displayed name, then close the viewer's
            // left panel.
            TabletPDFBehaviour targetViewer = m_pdfViewerVR.GetComponent<TabletPDFBehaviour>();
            targetViewer.LoadDocumentFromPath(path);
            targetViewer.SetPdfName(pdfName);
            targetViewer.m_leftPanel.SetOpened(false);
        }

        public void SelectVideo(string videoPath, string videoName)
        {
            m_menuWithTabsGenerator.Navigate(m_visualisationUI);
            m_videoViewerVR.SetActive(true);
            m_pdfViewerVR.SetActive(false);
            m_imageViewerVR.SetActive(false);

            // SetUrlVideo receives the file path, and the name is set before DisplayVideos is
            // called.
            VideoPlayerBehaviour videoPlayer = m_videoViewerVR.GetComponent<VideoPlayerBehaviour>();
            videoPlayer.SetUrlVideo(videoPath);
            videoPlayer.SetVideoName(videoName);
            videoPlayer.DisplayVideos();
        }

        public void SelectImage(string imagePath, string imageName)
        {
            m_menuWithTabsGenerator.Navigate(m_visualisationUI);
            m_videoViewerVR.SetActive(false);
            m_pdfViewerVR.SetActive(false);
            m_imageViewerVR.SetActive(true);

            // A new Texture2D is read from the file each time an image is selected;
            // SetCorrectImageRatio runs only after that texture is assigned.
            Texture2D textureFromFile = VSImageReader.ReadImageToTexture2D(imagePath, 2048);
            ImagePanelBehaviour imagePanelBehaviour = m_imageViewerVR.GetComponent<ImagePanelBehaviour>();

            imagePanelBehaviour.SetImageName(imageName);
            imagePanelBehaviour.Image.texture = textureFromFile;

            imagePanelBehaviour.SetCorrectImageRatio();
        }

        public void OpenFileBrowser()
        {
            // Reactivates this panel and destroys any browser left from an earlier call, so at
            // most one browser instance is tracked.
            ResetImportPanelToStandardUse();

            if (VSPlayer.Instance.IsVRMode())
            {
                // In VR, the browser is spawned under this menu's parent and shrunk to 60% of its
                // scale; for example, a local scale of (1, 1, 1) becomes (0.6, 0.6, 0.6).
                m_instanceOfWorldFileBrowser = VsFileBrowser.InstantiateWorldFileBrowser(base.transform.parent);
                m_instanceOfWorldFileBrowser.transform.localScale *= .6f;

                var vsFileBrowser = m_instanceOfWorldFileBrowser.GetComponentInChildren<VsFileBrowser>();
                // The panel is hidden only when the spawned object contains a VsFileBrowser;
                // without one, the panel stays visible and no overlay-switch button is wired.
                if (vsFileBrowser)
                {
                    vsFileBrowser.DefineToOverlayButtonAction(SwitchFromWorldToOverlay);

                    base.gameObject.SetActive(false);
                }
            }
            else
            {
                // Outside VR, the overlay browser is used directly and the panel is hidden while
                // it is open.
                m_instanceOfWorldFileBrowser = VsFileBrowser.InstantiateOverlayFileBrowser();

                base.gameObject.SetActive(false);
            }

            // The dialog is opened in both branches; cancelling calls
            // ResetImportPanelToStandardUse, which brings the panel back and destroys the browser.
            InitializeFileBrowser(OnSuccess, ResetImportPanelToStandardUse);
        }

        private void ResetImportPanelToStandardUse()
        {
            // Serves as the dialog's cancel callback, as the last step of OnSuccess and as the
            // first step of each browser opening.
            base.gameObject.SetActive(true);

            // Unity's overloaded bool conversion is false for a destroyed object, so a reference
            // left over from an earlier destroy is skipped.
            if (m_instanceOfWorldFileBrowser)
            {
                VS.Util.GameObjectUtil.Destroy(m_instanceOfWorldFileBrowser);
            }
        }

        private void SwitchFromWorldToOverlay()
        {
            // The world browser is destroyed first, then an overlay one is created and the dialog
            // is reopened with the same callbacks. The ten-second notice asks the user, in French,
            // to take off the headset to work with the import window.
            ResetImportPanelToStandardUse();

            m_instanceOfWorldFileBrowser = VsFileBrowser.InstantiateOverlayFileBrowser();

            base.gameObject.SetActive(false);

            InitializeFileBrowser(OnSuccess, ResetImportPanelToStandardUse);

            NotificationManager.Get().CreateTemporaryNotification("Veuillez retirer votre casque afin d'interagir avec la fenêtre d'import de documents", 10f);
        }

        private void InitializeFileBrowser(SimpleFileBrowser.FileBrowser.OnSuccess onSuccess, SimpleFileBrowser.FileBrowser.OnCancel onCancel)
        {
            // The title comes from the "Tablette" localisation table, while the filter names and
            // the "Ajouter" button text are fixed strings.
            string chooseFilesImportString = LocalizationUtil.GetLocalizedString("Tablette", "Choosefilesimport");

            // The false argument hides SimpleFileBrowser's built-in all-files filter, so the first
            // filter, which lists every extension handled below, is the broadest one offered.
            FileBrowser.SetFilters(false,
                new FileBrowser.Filter("All formats", ".jpg", ".png", ".pdf",
                    ".avi", ".mp4", ".mp3", ".wav"),
                new FileBrowser.Filter("Images", ".jpg", ".png"),
                new FileBrowser.Filter("PDF Files", ".pdf"),
                new FileBrowser.Filter("Video Files", ".avi", ".mp4"),
                new FileBrowser.Filter("Sound Files", ".mp3", ".wav"));

            // The dialog picks files with multi-selection enabled; the two null arguments leave
            // the initial folder and file name to the library.
            FileBrowser.ShowLoadDialog(onSuccess, onCancel,
                FileBrowser.PickMode.Files, true, null, null, chooseFilesImportString, "Ajouter");
        }

        void OnSuccess(string[] files)
        {
            // A null or empty array is logged as an error and nothing is written to the field.
            if (files.IsNullOrEmpty())
            {
                Debug.LogError("[ImportDocument] Via browser :: no item selected.");
                return;
            }
            // More than one path only raises a warning; all of them are still written below.
            if (files.Length > 1)
            {
                Debug.LogWarning("[ImportDocument] Via browser :: selected more than one item. Is not possible at the moment.");
            }

            // Each path is followed by a semicolon, so ["a.png", "b.pdf"] becomes "a.png;b.pdf;",
            // the format ImportDocument splits. No file is imported until ImportDocument runs.
            var list = new StringBuilder();
            files.ForEach(file => { list.Append(file + ";"); });
            m_inputField.text = list.ToString();
            ResetImportPanelToStandardUse();
        }

        public void ImportDocument()
        {
            // RemoveEmptyEntries drops the empty piece after the trailing semicolon, so
            // "a.png;b.pdf;" yields two paths.
            var files = m_inputField.text.Split(';', StringSplitOptions.RemoveEmptyEntries);
            foreach (var file in files)
            {
                // Each file is copied first, and the copy's path is what gets registered. A name
                // that already exists in the destination yields "", which the overload below
                // ignores. If File.Copy throws, for example on a missing source, the loop stops
                // and the field is not cleared.
                ImportDocument(DuplicateFile(file));
            }

            m_inputField.text = "";
            // Raised once, after the whole batch.
            FileLoaderManager.ImportListUpdated?.Invoke();
        }

        private void ImportDocument(string file)
        {
            // Lowercasing lets ".PNG" or ".Mp4" match; an empty path or an extension such as
            // ".txt" matches no case, and nothing is created.
            var extensionStr = Path.GetExtension(file).ToLower();
            switch (extensionStr)
            {
                case ".png":
                case ".jpg":
                    CreateImageGroup(file);
                    break;
                case ".wav":
                case ".mp3":
                    CreateSoundGroup(file);
                    break;
                case ".avi":
                case ".mp4":
                    CreateVideoGroup(file);
                    break;
                case ".pdf":
                    CreatePdfGroup(file);
                    break;
            }
        }

        private string DuplicateFile(string file)
        {
            string filePath = GlobalManager.Instance.SessionManager.GetImportedDocumentsFolder();

            // Si le fichier existe déjà, on ne l'importe pas
            return TryCopyFileInDestination(filePath, file);
        }

        private string TryCopyFileInDestination(string destinationFolder, string filePath)
        {
            // Only the file name is kept: "D:/media/clip.mp4" is copied to "<folder>/clip.mp4".
            // Two sources with the same name in different folders therefore map to the same copy
            // path.
            var filename = Path.GetFileName(filePath);
            var copyPath = Path.Combine(destinationFolder, filename);

            // An existing copy is never overwritten: the user gets a six-second localized notice,
            // and the empty return makes the caller skip the file.
            if (File.Exists(copyPath))
            {
                NotificationManager.Get().CreateTemporaryNotification(
                    LocalizationUtil.GetLocalizedString("ImportMenu", "FileAlreadyExists"), 6f);
                return "";
            }

            File.Copy(filePath, copyPath);

            return copyPath;
        }

        /// <summary>
        /// The three ToggleAll methods here and ToggleAllVideos below each reapply one toggle's
        /// current isOn to its type's clones, the same rule RefreshList applies after rebuilding.
        /// </summary>
        public void ToggleAllFiles()
        {
            foreach (GameObject go in m_instancedPdf)
            {
                go.SetActive(m_toggleAllFiles.isOn);
            }
        }
        public void ToggleAllImages()
        {
            foreach (GameObject go in m_instancedImages)
            {
                go.SetActive(m_toggleAllImages.isOn);
            }
        }

        public void ToggleAllSounds()
        {
            foreach (GameObject go in m_instancedSounds)
            {
                go.SetActive(m_toggleAllSounds.isOn);
            }
        }

        /// <summary>
        /// Cette fonction permet de créer une annotation de type image importée
        /// </summary>
        public void CreateAnnotationFromImportedDocument()
        {
            // PoUR L'INSTANT SEULEMENT !
            if (m_selectedDocumentVignette == null || m_selectedDocumentVignette.Document.Type == default(DocumentType))
            {
                // Rejects a missing selection and any document whose Type is the enum's default
                // value.
                Debug.LogWarning("[ImportDocument] Only imported documents of image,pdf or video type can be created as annotation.");
                return;
            }

            // The document is copied into the session's internal documents folder before the
            // annotation is created.
            CopyDocumentToProjectFolderInternalDocuments();

            m_menuWithTabsGenerator.Navigate(m_gestionUI);
            var prefab = GlobalManager.Instance.GetResources().AnnotationImportedDocumentPrefab;
            AnnotationImportedDocument annotationImportedDocument = Instantiate(prefab).GetComponent<AnnotationImportedDocument>();
            annotationImportedDocument.InitializeByDocument(m_selectedDocumentVignette);

            // hmdTransform.forward is a unit vector, so the annotation appears one unit straight
            // ahead of the headset; a headset at (0, 1.6, 0) facing +z places it at (0, 1.6, 1).
            annotationImportedDocument.transform.position = VSPlayer.Instance.hmdTransform.position + VSPlayer.Instance.hmdTransform.forward;
            annotationImportedDocument.TryUpdateSession();

            if (m_selectedDocumentVignette.Document.Type == DocumentType.Video)
            {
                // Video annotations are moved to and shown at frame one right after creation.
                annotationImportedDocument.VideoGoAndShowFrameNumberOne();
            }

            // Only annotations not flagged WasCreatedDuringLearning get a vignette request, with
            // no menu, and an entry in the static list.
            if (!annotationImportedDocument.m_defaultSelectionable.SerializableBehaviour.WasCreatedDuringLearning)
            {
                GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.AnnotationImportedDocument, null, annotationImportedDocument);
                s_listAnnotationImportedDocument.Add(annotationImportedDocument);
            }
        }

        private void CopyDocumentToProjectFolderInternalDocuments()
        {
            var projectResourcesFolder = GlobalManager.Instance.SessionManager.GetInternalDocumentsFolderPath();
            // The copy is named by the document's FileName alone. A file with that name already in
            // the folder is kept, not replaced, so repeated annotations from one document share
            // one copy.
            var destination = Path.Combine(projectResourcesFolder, m_selectedDocumentVignette.Document.FileName);

            if (!File.Exists(destination))
            {
                File.Copy(m_selectedDocumentVignette.Document.FilePath, destination);
            }
        }

        /// <summary>
        /// Permet d'activer l'affichage de tout les documents Import (Videos)
        /// </summary>
        public void ToggleAllVideos()
        {
            foreach (GameObject go in m_instancedVideo)
            {
                go.SetActive(m_toggleAllVideos.isOn);
            }
        }

        public void CreateAnnotationImportedImageListItem(AnnotationImportedDocument annotationImportedDocument)
        {
            // Adds one entry without rebuilding the list. Because the entry is tracked in
            // m_annotationImportedImageItemList, the next RefreshAnnotationImportedImageList
            // destroys it along with the others. Unlike rebuilt entries, it gets no RefInPool, and
            // its path is set to the annotation's name.
            var go = Instantiate(m_worldImageItem, m_gestionTransform);
            AnnotationImportedDocumentVignette annotationImportedImageVignette = go.GetComponent<AnnotationImportedDocumentVignette>();
            m_annotationImportedImageItemList.Add(go.gameObject);
            annotationImportedImageVignette.SetPath(annotationImportedDocument.AnnotationName);
            annotationImportedImageVignette.Menu = this;
            annotationImportedImageVignette.TargetObject = annotationImportedDocument;
        }

        public static void AddAnnotationImported(AnnotationImportedDocument ann)
        {
            // Static, so annotations can register here without reference to any menu instance.
            s_listAnnotationImportedDocument.Add(ann);
        }

        public static void RemoveAnnotationImported(AnnotationImportedDocument ann)
        {
            s_listAnnotationImportedDocument.Remove(ann);
        }

        public void OpenMultipleChoicesWindow()
        {
            // With nothing selected on the current tab, a six-second localized notice is shown and
            // no window opens.
            if (MultiChoicesBehaviour.SelectedOptions.Count == 0)
            {
                string localized = LocalizationUtil.GetLocalizedString(m_tabletId, "PleaseSelectAtLeastOneElement");
                NotificationManager.Get().CreateTemporaryNotification(localized, 6);
                return;
            }

            List<ContextualAction> actionList = new List<ContextualAction>()
            {
                new(AskDeleteMultiSelection, LocalizationUtil.GetLocalizedString(m_tabletId, "Delete"))
            };
            // The show/hide action is offered only when the displayed tab's GameObject is named
            // exactly "PanelForMenuWithTabsPrefabGestion"; renaming that object in the scene
            // removes the action.
            if (m_menuWithTabsGenerator.CurrentDisplayedMenu.gameObject.name == "PanelForMenuWithTabsPrefabGestion")
            {
                actionList.Add(new(()=>ChangeMultiSelectionVisibility(null), LocalizationUtil.GetLocalizedString(m_tabletId, "ShowHideEn3D")));
            }
            MultiChoicesBehaviour.OpenWindow(actionList);
        }

        /// <summary>
        /// A shared documents folder's tile is read again from its folder once the user confirms,
        /// as the shared folders' menu does.
        /// </summary>
        public void Refresh(DocumentsPartageVignette vignette)
        {
            // The dialog is activated before it is filled. CancelDelete serves as the cancel
            // handler and is also called first on confirmation, before vignette.Refresh runs.
            m_confirmationWindowBehaviour.gameObject.SetActive(true);
            m_confirmationWindowBehaviour.SetDialogBox(LocalizationUtil.GetLocalizedString(m_tabletId, "RefreshPartage"), () =>
            {
                CancelDelete();
                vignette.Refresh();
            }, CancelDelete);
        }

        public void CloseMultiChoicesWindow()
        {
            // Reaches the MultiChoicesBehaviour of whichever tab is displayed at call time, which
            // can differ from the one OpenMultipleChoicesWindow opened if the tab has changed.
            MultiChoicesBehaviour.CloseWindow();
        }
    }
}
