/*
 * An annotation that shows an imported image, PDF or video in the scene, can switch between a full
 * view and a miniature, and keeps its entry in the session manager up to date. SetDocumentType
 * records the type and picks the visuals. TrySettingSpriteByName then starts the matching loader,
 * which activates that type's objects, destroys the other types' objects and sets m_isSet, so
 * later type setup is skipped. ToItem writes the type flags, the PDF page and zoom, the video
 * frame, the miniature flag and the app state into Item metadata. RecoverDocumentLastSessionState
 * reads them back in a coroutine once loading has finished. Static PDF and video events call
 * TryUpdateSession; they are subscribed in OnEnable and removed in OnDestroy.
 */
using Paroxe.PdfRenderer;
using Script.Interaction.SelectionSystem;
using Script.Learning.Data;
using Script.Tools.Import;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Script.General.Managers;
using Script._3DModelDisplay;
using Script.Interfaces;
using Script.General;
using Script.AbstractClasses;
using Script.Util;
using VS.Util;
using Sirenix.Utilities;

namespace Script.Tools.Annotation
{
    public class AnnotationImportedDocument : AnnotationWithOptionalTextBehaviour, IItemVignettable
    {
        /// <summary>
        /// Full-size image view. It is destroyed once the document turns out to be a PDF or video,
        /// or its file is missing.
        /// </summary>
        [SerializeField]
        private GameObject m_imageGO;

        [SerializeField]
        private GameObject m_pdfGO;

        [SerializeField]
        private GameObject m_videoGO;

        /// <summary>
        /// Parent of the miniature visuals. It is active in miniature mode and in the
        /// file-not-found state.
        /// </summary>
        [SerializeField]
        private GameObject m_miniatureHolderGO;

        /// <summary>
        /// Placeholder shown instead of any document view when the source file was deleted.
        /// </summary>
        [SerializeField]
        private GameObject m_miniatureFileNotFoundGO;

        [SerializeField]
        private GameObject m_miniatureImageGO;

        [SerializeField]
        private GameObject m_miniaturePdfGO;

        [SerializeField]
        private GameObject m_miniatureVideoGO;

        /// <summary>
        /// Shown only while the full view is active; UpdateMenuButtons keeps it opposite to
        /// m_dontShowAsMiniatureButton.
        /// </summary>
        [SerializeField]
        private GameObject m_showAsMiniatureButton;

        [SerializeField]
        private GameObject m_dontShowAsMiniatureButton;

        /// <summary>
        /// Set by SetDocumentType. In every switch here, None is handled exactly like Image.
        /// </summary>
        private DocumentType m_documentType;

        /// <summary>
        /// Only ever goes from false to true, because SetDocumentType never lowers it. While true,
        /// TrySettingSpriteByName returns false without loading anything.
        /// </summary>
        private bool m_sourceDocumentWasManuallyDeleted = false;

        private bool m_showAsMiniature = false;

        /// <summary>
        /// Set by OnDestroy or MarkToDestroy. It stops the video event handlers from saving or
        /// rewinding a document that is being removed.
        /// </summary>
        private bool m_markToDestroy = false;

        /// <summary>
        /// Cached from the TabletPDFBehaviour in IsPdfType. Only PDF events whose sender is this
        /// exact viewer are acted on.
        /// </summary>
        private PDFViewer m_myPDFViewer = null;

        /// <summary>
        /// Found lazily under m_videoGO by IsVideoType, TryStartVideo or the recovery coroutine.
        /// </summary>
        private VideoPlayerBehaviour m_myVideoPlayerBehaviour = null;

        /// <summary>
        /// Seconds waited in the current stage of the recovery coroutine, reset after each stage so
        /// each stage gets its own budget. It is post-incremented and compared with 20, so with
        /// one-second waits a stage gives up after the 22nd wait (the check 21 &gt; 20).
        /// </summary>
        private int m_waitTimeOut = 0;
        public DocumentType DocumentType { get => m_documentType; }

        /// <summary>
        /// The facing and verticality locks last in use; a gizmo rotation clears them with the
        /// locks.
        /// </summary>
        public bool LastFacingUseValue { get; set; }
        public bool LastVerticalityLockedValue { get; set; }

        /// <summary>
        /// The events are static, so every instance hears every viewer's events; the handlers
        /// therefore filter on the sender.
        /// </summary>
        private void OnEnable()
        {
            PDFViewer.OnSaveableSessionChanges += OnSaveableSessionChangesPDFViewer;
            MediaPlayerBehaviour.OnSaveableSessionChanges += OnSaveableSessionChangesVideoPlayerBehaviour;
            MediaPlayerBehaviour.OnVideoEnded += OnVideoEnded;
        }

        /// <summary>
        /// The flag is set before unsubscribing so that video handlers reached during teardown do
        /// nothing. Unsubscribing stops the static events from calling into this destroyed
        /// component.
        /// </summary>
        protected override void OnDestroy()
        {
            m_markToDestroy = true;
            PDFViewer.OnSaveableSessionChanges -= OnSaveableSessionChangesPDFViewer;
            MediaPlayerBehaviour.OnSaveableSessionChanges -= OnSaveableSessionChangesVideoPlayerBehaviour;
            MediaPlayerBehaviour.OnVideoEnded -= OnVideoEnded;
            base.OnDestroy();
        }

        /// <summary>
        /// Reports an ADD only when m_serializable is absent or was not created during learning;
        /// documents created in learning are kept out of the session's document list.
        /// </summary>
        protected override void AddAnnotationToSession()
        {
            if (!m_serializable || !m_serializable.WasCreatedDuringLearning)
            {
                RvAnnotation3DItem itemToAdd = (RvAnnotation3DItem)ToItem();
                GlobalManager.Instance.SessionManager.OnEditableUpdateDocuments(itemToAdd, SessionManager.ActionType.ADD);
            }
        }

        /// <summary>
        /// The REMOVE is sent only when a session manager exists; the vignette and import-menu
        /// cleanup runs either way.
        /// </summary>
        public override void RemoveFromSessionManager(bool saveSession = true)
        {
            SessionManager sessionManager = GlobalManager.Instance.SessionManager;
            if (sessionManager)
            {
                sessionManager.OnEditableUpdateDocuments((RvAnnotation3DItem)ToItem(), SessionManager.ActionType.REMOVE, saveSession);
            }
            RemoveFromAnnotationList();
        }

        /// <summary>
        /// Uses the same learning filter as AddAnnotationToSession. The action is DELETE if the
        /// default selectionable is destroyed, otherwise UPDATE, and a destroyed selectionable also
        /// drops the vignette.
        /// </summary>
        public override void TryUpdateSession()
        {
            if (!m_serializable || !m_serializable.WasCreatedDuringLearning)
            {
                RvAnnotation3DItem itemToUpdate = (RvAnnotation3DItem)ToItem();
                GlobalManager.Instance.SessionManager.OnEditableUpdateDocuments(itemToUpdate, m_defaultSelectionable.IsDestroyed() ? SessionManager.ActionType.DELETE : SessionManager.ActionType.UPDATE);
            }

            if (m_defaultSelectionable.IsDestroyed())
            {
                RemoveFromAnnotationList();
            }
        }

        /// <summary>
        /// Saves only when the event comes from this document's own viewer, the PDF is loaded, the
        /// session manager reports m_isDone and the player is initialized; events from other
        /// documents' viewers are ignored.
        /// </summary>
        private void OnSaveableSessionChangesPDFViewer(PDFViewer sender)
        {

            if (m_myPDFViewer != null && m_myPDFViewer == sender && m_myPDFViewer.IsLoaded && GlobalManager.Instance.SessionManager.m_isDone && VSPlayer.Instance != null && VSPlayer.Instance.IsInitialized)
            {
                TryUpdateSession();
            }
        }

        /// <summary>
        /// The event sender is a MediaPlayerBehaviour, so it is compared with GetMediaPlayer() of
        /// the cached behaviour. A document marked for destruction is not saved.
        /// </summary>
        private void OnSaveableSessionChangesVideoPlayerBehaviour(MediaPlayerBehaviour sender)
        {
            if (m_myVideoPlayerBehaviour != null && m_myVideoPlayerBehaviour.GetMediaPlayer() == sender && m_myVideoPlayerBehaviour.IsVideoPlayerReady() && GlobalManager.Instance.SessionManager.m_isDone && VSPlayer.Instance != null && VSPlayer.Instance.IsInitialized && !m_markToDestroy)
            {
                TryUpdateSession();
            }
        }

        /// <summary>
        /// When this document's video ends, it is rewound to frame 1 and that frame is shown.
        /// </summary>
        private void OnVideoEnded(MediaPlayerBehaviour sender)
        {
            if (m_myVideoPlayerBehaviour != null && m_myVideoPlayerBehaviour.GetMediaPlayer() == sender && GlobalManager.Instance.SessionManager.m_isDone && VSPlayer.Instance != null && VSPlayer.Instance.IsInitialized && !m_markToDestroy)
            {
                VideoGoAndShowFrameNumberOne();
            }
        }

        /// <summary>
        /// Factory for a new document annotation. The type and deleted flag are set before
        /// InitializeAnnotationByReference, so m_documentType is already known to anything that
        /// initialization triggers. The vignette is requested last, with the finished instance as
        /// its target.
        /// </summary>
        public static AnnotationImportedDocument Create(string path, Vector3 position, RvMetadataSet metadata, DocumentType docType = DocumentType.None, bool sourceDocumentWasManuallyDeleted = false)
        {
            AnnotationImportedDocument res = Instantiate(GlobalManager.Instance.GetResources().AnnotationImportedDocumentPrefab).GetComponent<AnnotationImportedDocument>();
            res.ChangeFolder(AnnotationImages.ImageFolder.Personal);
            res.SetDocumentType(docType, sourceDocumentWasManuallyDeleted);
            res.InitializeAnnotationByReference(path);
            // The stored state must be an integer string, because int.Parse throws otherwise. The
            // unchecked cast to byte keeps only the low 8 bits, for example 256 becomes 0 and 300
            // becomes 44.
            res.m_appState = (byte)int.Parse(metadata.getMetadata("state").ToString());
            res.transform.position = position;
            GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.AnnotationImportedDocument, null, res);
            return res;
        }

        /// <summary>
        /// Set-up path from an import vignette. The type comes from the vignette's document, and
        /// the file is resolved by name in the Personal folder before the annotation reference is
        /// created.
        /// </summary>
        public void InitializeByDocument(ImportedDocumentVignette newImportedDocumentVignette)
        {
            ChangeFolder(AnnotationImages.ImageFolder.Personal);
            SetDocumentType(newImportedDocumentVignette.Document.Type);
            InitializeAnnotationByNameAndFolder(newImportedDocumentVignette.Document.FileName, AnnotationImages.ImageFolder.Personal);
            CreateAnnotationReference();
        }

        /// <summary>
        /// Builds on the Item filled by the base class. An existing type flag is reset to "False"
        /// before the current type's flag is set to "True", so a flag left from an earlier type
        /// does not stay "True".
        /// </summary>
        public override RvDEItem ToItem()
        {
            base.ToItem();

            // Overwrites any state restored in Create with the current application mode, so the
            // saved state always reflects the mode at save time.
            m_appState = (byte)AppState.GetApplicationMode();
            if (Item.getMetadata("importedPdf") != null){ Item.setMetadata("importedPdf", "False"); }
            if (Item.getMetadata("importedVideo") != null){ Item.setMetadata("importedVideo", "False"); }
            if (Item.getMetadata("importedImage") != null){ Item.setMetadata("importedImage", "False"); }
            switch (m_documentType)
            {
                case DocumentType.Pdf:
                    Item.setMetadata("importedPdf", "True");
                    // Page and zoom are written only while the viewer is loaded; otherwise any
                    // earlier values stay in Item. The zoom keeps at most two decimals, for
                    // example 1.256 becomes "1.26" and 2.0 becomes "2".
                    if(m_myPDFViewer != null && m_myPDFViewer.IsLoaded)
                    {
                        Item.setMetadata("importedPdfPage", m_myPDFViewer.CurrentPageIndex.ToString());
                        Item.setMetadata("importedPdfZoom", m_myPDFViewer.ZoomFactor.ToString("0.##"));
                    }
                    break;
                case DocumentType.Video:
                    Item.setMetadata("importedVideo", "True");
                    // The frame is written only while the player is ready, so an unready player
                    // leaves the previous frame value in place.
                    if (m_myVideoPlayerBehaviour != null && m_myVideoPlayerBehaviour.IsVideoPlayerReady())
                    {
                        Item.setMetadata("importedVideoCurrentFrame", m_myVideoPlayerBehaviour.GetVideoCurrentFrame().ToString());
                    }
                    break;
                case DocumentType.None:
                case DocumentType.Image:
                    Item.setMetadata("importedImage", "True");
                    break;
            }

            Item.setMetadata("showAsMiniature", m_showAsMiniature);
            Item.setMetadata("state", m_appState.ToString());
            return Item;
        }

        /// <summary>
        /// Finds the vignette whose TargetObject is this annotation. A missing list or vignette is
        /// silent for learning documents and logged as an error otherwise. Found vignettes are
        /// deleted without destroying their GameObject, and the annotation is removed from the
        /// import menu.
        /// </summary>
        protected override void RemoveFromAnnotationList()
        {
            VignetteGestionManager vignetteGestionManager = GlobalManager.Instance.VignetteGestionManager;
            List<AnnotationImportedDocumentVignette> tmpAnnotationImportedDocumentVignettesList = vignetteGestionManager.GetListAnnotationImportedDocumentVignettes();
            if (tmpAnnotationImportedDocumentVignettesList.IsNullOrEmpty())
            {
                if (m_serializable && m_serializable.IsLearning)
                {
                    return;
                }

                Debug.LogError("[AnnotationImportedDocument : RemoveFromAnnotationList] list of vignettes is null or empty but we're trying to delete a vignette.");
                return;
            }

            AnnotationImportedDocumentVignette vignetteToDestroy = tmpAnnotationImportedDocumentVignettesList.Find(x => (AnnotationImportedDocument)x.TargetObject == this);
            if (!vignetteToDestroy)
            {
                if (m_serializable && m_serializable.IsLearning)
                {
                    return;
                }

                Debug.LogError($"[AnnotationImportedDocument : RemoveFromAnnotationList] we didn't find a vignette corresponding to the item were trying to delete : {Item.CategoryId}.");
                return;
            }

            vignetteGestionManager.DeleteAnnotationImportedDocumentVignetteWithoutDestroyingGo(vignetteToDestroy);
            ImportMenuBehaviour.RemoveAnnotationImported(this);
        }

        /// <summary>
        /// Documents created during learning are never registered in the import menu, which matches
        /// the filter used for session updates.
        /// </summary>
        protected override void AddToAnnotationList()
        {
            if (m_serializable && m_serializable.WasCreatedDuringLearning)
            {
                return;
            }

            ImportMenuBehaviour.AddAnnotationImported(this);
        }

        /// <summary>
        /// The deleted flag is sticky. For example, after Create passes true, a later
        /// SetDocumentType(type) call with the default false leaves it true, and the not-found
        /// placeholder stays.
        /// </summary>
        public void SetDocumentType(DocumentType docType, bool sourceDocumentWasManuallyDeleted = false)
        {
            m_documentType = docType;

            if (!m_sourceDocumentWasManuallyDeleted)
            {
                m_sourceDocumentWasManuallyDeleted = sourceDocumentWasManuallyDeleted;
            }

            if (m_sourceDocumentWasManuallyDeleted)
            {
                IsMiniatureFileNotfound();
            }
            else
            {
                // Not deleted: shows the miniature or full view for the new type according to the
                // current m_showAsMiniature.
                ApplyMiniatureOrNormalMode(m_showAsMiniature);
            }
        }

        /// <summary>
        /// Runs only until m_isSet is true. It activates the PDF view, caches its viewer, makes the
        /// resizer act on the PDF object and destroys the image, video and not-found objects. After
        /// that the type cannot be switched back.
        /// </summary>
        private void IsPdfType()
        {
            if (m_isSet)
            {
                return;
            }

            m_pdfGO.SetActive(true);
            TabletPDFBehaviour tabletPDFBehaviour = m_pdfGO.GetComponentInChildren<TabletPDFBehaviour>();
            if (tabletPDFBehaviour != null && tabletPDFBehaviour.m_pdfViewer != null)
            {
                m_myPDFViewer = tabletPDFBehaviour.m_pdfViewer;
            }
            GetComponent<RescalableWithoutUI>().ChangeResizeTarget(m_pdfGO);
            DestroyVideoGOs();
            DestroyImageGOs();
            DestroyMiniatureFileNotFoundGO();
        }

        private void IsImageType()
        {
            if (m_isSet)
            {
                return;
            }

            m_imageGO.SetActive(true);
            GetComponent<RescalableWithoutUI>().ChangeResizeTarget(m_imageGO);
            DestroyVideoGOs();
            DestroyPdfGOs();
            DestroyMiniatureFileNotFoundGO();
        }

        /// <summary>
        /// Same steps as IsPdfType for the video view. The cached player is kept if none is found
        /// under m_videoGO.
        /// </summary>
        private void IsVideoType()
        {
            if (m_isSet)
            {
                return;
            }

            m_videoGO.SetActive(true);
            VideoPlayerBehaviour tmpVideo = m_videoGO.GetComponentInChildren<VideoPlayerBehaviour>();
            if (tmpVideo != null)
            {
                m_myVideoPlayerBehaviour = tmpVideo;
            }
            GetComponent<RescalableWithoutUI>().ChangeResizeTarget(m_videoGO);
            DestroyImageGOs();
            DestroyPdfGOs();
            DestroyMiniatureFileNotFoundGO();
        }

        /// <summary>
        /// Not guarded by m_isSet. It shows the placeholder, hides the text, removes the holder's
        /// box colliders and destroys the visuals of all three document types.
        /// </summary>
        private void IsMiniatureFileNotfound()
        {
            m_miniatureHolderGO.SetActive(true);
            m_miniatureFileNotFoundGO.SetActive(true);
            m_textGameObject.SetActive(false);
            BoxCollider[] boxColliders = m_miniatureHolderGO.GetComponents<BoxCollider>();
            foreach (BoxCollider boxCollider in boxColliders)
            {
                GameObjectUtil.Destroy(boxCollider);
            }
            DestroyImageGOs();
            DestroyPdfGOs();
            DestroyVideoGOs();
        }

        /// <summary>
        /// PDF and video toggle only the box colliders on their own root object. Image and None use
        /// the base behaviour, and any other type is left unchanged.
        /// </summary>
        public override void SetAllCollidersEnabled(bool val)
        {
            switch (m_documentType)
            {
                case DocumentType.Pdf:
                case DocumentType.Video:
                    SetCollidersEnabledForPDFandVideo(val);
                    break;
                case DocumentType.None:
                case DocumentType.Image:
                    base.SetAllCollidersEnabled(val);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The null check covers the case where the target object was already destroyed or no type
        /// matched.
        /// </summary>
        private void SetCollidersEnabledForPDFandVideo(bool val)
        {
            GameObject TargetGO = null;
            if (m_documentType == DocumentType.Pdf)
            {
                TargetGO = m_pdfGO;
            }
            else if (m_documentType == DocumentType.Video)
            {
                TargetGO = m_videoGO;
            }

            if (TargetGO != null)
            {
                BoxCollider[] boxColliders = TargetGO.GetComponents<BoxCollider>();
                foreach (BoxCollider boxCollider in boxColliders)
                {
                    boxCollider.enabled = val;
                }
            }
        }

        /// <summary>
        /// Called through the base annotation loading. It dispatches on m_documentType, so
        /// SetDocumentType must run first.
        /// </summary>
        protected override bool TrySettingSpriteByName(string annotationName, AnnotationImages.ImageFolder folder, SpriteRenderer spriteRenderer, LearningStep learningStep = null)
        {
            if (m_sourceDocumentWasManuallyDeleted)
            {
                return false;
            }

            switch (m_documentType)
            {
                case DocumentType.Pdf:
                    return TryStartPDF(annotationName);
                case DocumentType.Video:
                    return TryStartVideo(annotationName);
                case DocumentType.None:
                case DocumentType.Image:
                    return TryStartImage(annotationName, folder, spriteRenderer, learningStep);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The path is the internal documents folder, a backslash and the file name. m_isSet is set
        /// only after IsPdfType, because IsPdfType returns early once the flag is true.
        /// </summary>
        private bool TryStartPDF(string nameDoc)
        {
            TabletPDFBehaviour tabletPdfBehaviour = m_pdfGO.GetComponentInChildren<TabletPDFBehaviour>();
            if (tabletPdfBehaviour == null)
            {
                return false;
            }

            tabletPdfBehaviour.LoadDocumentFromPath(GlobalManager.Instance.SessionManager.GetInternalDocumentsFolderPath(false)+ "\\"+ nameDoc);
            tabletPdfBehaviour.SetPdfName(nameDoc);

            // Loads the PDF with the side panel of the tablet view closed.
            tabletPdfBehaviour.m_leftPanel.SetOpened(false);

            IsPdfType();
            m_isSet = true;

            return true;
        }

        /// <summary>
        /// Reuses the cached player or searches under m_videoGO, and returns false when neither
        /// gives a player.
        /// </summary>
        private bool TryStartVideo(string nameDoc)
        {
            if (m_myVideoPlayerBehaviour == null)
            {
                VideoPlayerBehaviour tmpVideo = m_videoGO.GetComponentInChildren<VideoPlayerBehaviour>();
                if (tmpVideo != null)
                {
                    m_myVideoPlayerBehaviour = tmpVideo;
                }
                else
                {
                    return false;
                }
            }

            m_myVideoPlayerBehaviour.SetUrlVideo(GlobalManager.Instance.SessionManager.GetInternalDocumentsFolderPath(false) + "\\" + nameDoc);
            m_myVideoPlayerBehaviour.SetVideoName(nameDoc);
            m_myVideoPlayerBehaviour.DisplayVideos();

            IsVideoType();
            m_isSet = true;

            return true;
        }

        /// <summary>
        /// The extension is checked only when the name has exactly one dot. "scan.pdf" yields
        /// "pdf", which matches none of the PNG, JPEG or JPG lists, so the method returns false.
        /// "a.b.png" (three parts) and "photo" (one part) skip the check and are loaded as images.
        /// </summary>
        private bool TryStartImage(string annotationName, AnnotationImages.ImageFolder folder, SpriteRenderer spriteRenderer, LearningStep learningStep = null)
        {
            string[] strings = annotationName.Split('.');
            if (strings.Length == 2)
            {
                string extensionFile = strings[1].ToLower();
                if (!ExtensionUtil.PNG.Contains(extensionFile) && !ExtensionUtil.JPEG.Contains(extensionFile) && !ExtensionUtil.JPG.Contains(extensionFile))
                {
                    // Marks the document as set without setting up image visuals, so later type
                    // setup is skipped and the recovery coroutine's first wait ends.
                    m_isSet = true;
                    return false;
                }
            }

            // The image view is activated before the base class assigns the sprite.
            IsImageType();
            return base.TrySettingSpriteByName(annotationName, folder, spriteRenderer, learningStep);
        }

        /// <summary>
        /// Resets the timeout counter, then starts recovery as a coroutine, because the document
        /// may still be loading.
        /// </summary>
        public void RecoverDocumentLastSessionState()
        {
            m_waitTimeOut = 0;
            StartCoroutine(RoutineRecoverDocumentLastSessionState());
        }

        /// <summary>
        /// Runs in stages: wait for m_isSet, wait for the type's viewer or player to be ready,
        /// restore its saved position, then apply the miniature flag. Each wait polls once per
        /// second and ends the coroutine if it runs out of time.
        /// </summary>
        private IEnumerator RoutineRecoverDocumentLastSessionState()
        {
            while (!m_isSet)
            {
                yield return new WaitForSeconds(1);
                if(m_waitTimeOut++ > 20)
                {
                    Debug.LogError("[AnnotationImportedDocument][RoutineRecoverDocumentLastSessionState] : The m_isSet took more than 20 seconds to charge, this is not acceptable, we killed the process");
                    yield break;
                }
            }
            m_waitTimeOut = 0;

            // PDF: wait for the TabletPDFBehaviour, then for its viewer to load, then restore page
            // and zoom. Missing or unparsable values are skipped.
            if(m_documentType == DocumentType.Pdf)
            {
                TabletPDFBehaviour tmpTabletPdfBehaviour = m_pdfGO.GetComponentInChildren<TabletPDFBehaviour>();
                while (tmpTabletPdfBehaviour == null)
                {
                    yield return new WaitForSeconds(1);
                    tmpTabletPdfBehaviour = m_pdfGO.GetComponentInChildren<TabletPDFBehaviour>();
                    if(m_waitTimeOut++ > 20)
                    {
                        Debug.LogError("[AnnotationImportedDocument][RoutineRecoverDocumentLastSessionState] : The TabletPDFBehaviour took more than 20 seconds to charge, this is not acceptable, we killed the process");
                        yield break;
                    }
                }
                m_waitTimeOut = 0;

                while (!tmpTabletPdfBehaviour.m_pdfViewer.IsLoaded)
                {
                    yield return new WaitForSeconds(1);
                    if (m_waitTimeOut++ > 20)
                    {
                        Debug.LogError("[AnnotationImportedDocument][RoutineRecoverDocumentLastSessionState] : The TabletPDFBehaviour took more than 20 seconds to charge, this is not acceptable, we killed the process");
                        yield break;
                    }
                }
                m_waitTimeOut = 0;

                if (Item != null && Item.getMetadata("importedPdfPage") != null && int.TryParse(Item.getMetadata("importedPdfPage").ToString(), out int tmpPdfPageResult))
                {
                    tmpTabletPdfBehaviour.m_pdfViewer.GoToPage(tmpPdfPageResult);
                }
                if (Item != null && Item.getMetadata("importedPdfZoom") != null && float.TryParse(Item.getMetadata("importedPdfZoom").ToString(), out float tmpPdfZoomResult))
                {
                    tmpTabletPdfBehaviour.m_pdfViewer.ZoomFactor = tmpPdfZoomResult;
                }
            }

            // Video: find the player if needed, wait until it is ready, then jump to the saved
            // frame.
            if (m_documentType == DocumentType.Video)
            {
                if(m_myVideoPlayerBehaviour == null)
                {
                    m_myVideoPlayerBehaviour = m_videoGO.GetComponentInChildren<VideoPlayerBehaviour>();
                    while (m_myVideoPlayerBehaviour == null)
                    {
                        yield return new WaitForSeconds(1);
                        m_myVideoPlayerBehaviour = m_videoGO.GetComponentInChildren<VideoPlayerBehaviour>();
                        if(m_waitTimeOut++ > 20)
                        {
                            Debug.LogError("[AnnotationImportedDocument][RoutineRecoverDocumentLastSessionState] : The VideoPlayerBehaviour took more than 20 seconds to charge, this is not acceptable, we killed the process");
                            yield break;
                        }
                    }
                    m_waitTimeOut = 0;
                }

                while (!m_myVideoPlayerBehaviour.IsVideoPlayerReady())
                {
                    yield return new WaitForSeconds(1);
                    if (m_waitTimeOut++ > 20)
                    {
                        Debug.LogError("[AnnotationImportedDocument][RoutineRecoverDocumentLastSessionState] : The m_myVideoPlayerBehaviour.IsVideoPlayerReady() took more than 20 seconds to charge, this is not acceptable, we killed the process");
                        yield break;
                    }
                }
                m_waitTimeOut = 0;

                if (Item != null && Item.getMetadata("importedVideoCurrentFrame") != null && long.TryParse(Item.getMetadata("importedVideoCurrentFrame").ToString(), out long tmpVideoCurrentFrameResult))
                {
                    // Frames are counted from 1 here, so a stored 0 or -5 becomes 1.
                    if(tmpVideoCurrentFrameResult < 1)
                    {
                        tmpVideoCurrentFrameResult = 1;
                    }
                    m_myVideoPlayerBehaviour.InjectFrame(tmpVideoCurrentFrameResult);
                    // Shows the injected frame by playing exactly one frame.
                    m_myVideoPlayerBehaviour.TryPlayJustOneFrame();
                }
            }

            // The miniature mode is applied after the document has loaded, using the flag saved by
            // ToItem.
            if (Item != null && Item.getMetadata("showAsMiniature") != null)
            {
                m_showAsMiniature = Item.getMetadata("showAsMiniature").Equals("True");
                ApplyMiniatureOrNormalMode(m_showAsMiniature);
            }
        }

        /// <summary>
        /// Flips the mode, applies it and saves it. Going back to full view on a video plays one
        /// frame again.
        /// </summary>
        public void ToggleShowAsMiniature()
        {
            m_showAsMiniature = !m_showAsMiniature;
            ApplyMiniatureOrNormalMode(m_showAsMiniature);
            TryUpdateSession();

            if(m_documentType == DocumentType.Video && !m_showAsMiniature)
            {
                m_myVideoPlayerBehaviour.TryPlayJustOneFrame();
            }
        }

        /// <summary>
        /// The holder follows the flag, and for the current type the miniature and full objects are
        /// always set to opposite states.
        /// </summary>
        private void ApplyMiniatureOrNormalMode(bool showAsMiniature)
        {
            m_miniatureHolderGO.SetActive(showAsMiniature);

            switch (m_documentType)
            {
                case DocumentType.Pdf:
                    {
                        m_miniaturePdfGO.SetActive(showAsMiniature);
                        m_pdfGO.SetActive(!showAsMiniature);
                        break;
                    }
                case DocumentType.Video:
                    {
                        m_miniatureVideoGO.SetActive(showAsMiniature);
                        m_videoGO.SetActive(!showAsMiniature);
                        break;
                    }
                case DocumentType.None:
                case DocumentType.Image:
                    {
                        m_miniatureImageGO.SetActive(showAsMiniature);
                        m_imageGO.SetActive(!showAsMiniature);
                        break;
                    }
            }

            UpdateMenuButtons();
        }

        /// <summary>
        /// Each button offers the opposite of the current mode.
        /// </summary>
        protected override void UpdateMenuButtons()
        {
            base.UpdateMenuButtons();
            m_showAsMiniatureButton.SetActive(! m_showAsMiniature);
            m_dontShowAsMiniatureButton.SetActive(m_showAsMiniature);
        }

        public void VideoGoAndShowFrameNumberOne()
        {
            m_myVideoPlayerBehaviour.InjectFrame(1);
            m_myVideoPlayerBehaviour.TryPlayJustOneFrame();
        }

        /// <summary>
        /// Lets a caller stop the video handlers before OnDestroy runs.
        /// </summary>
        public void MarkToDestroy()
        {
            m_markToDestroy = true;
        }

        /// <summary>
        /// Each object is hidden, then passed to GameObjectUtil.Destroy. Once an object is
        /// destroyed, Unity's null comparison makes these checks fail, so repeated calls do
        /// nothing.
        /// </summary>
        private void DestroyImageGOs()
        {
            if (m_imageGO != null)
            {
                m_imageGO.SetActive(false);
                GameObjectUtil.Destroy(m_imageGO);
            }
            if (m_miniatureImageGO != null) {

                m_miniatureImageGO.SetActive(false);
                GameObjectUtil.Destroy(m_miniatureImageGO);
            }
        }

        private void DestroyPdfGOs()
        {
            if (m_pdfGO != null)
            {
                m_pdfGO.SetActive(false);
                GameObjectUtil.Destroy(m_pdfGO);
            }
            if (m_miniaturePdfGO != null) {
                m_miniaturePdfGO.SetActive(false);
                GameObjectUtil.Destroy(m_miniaturePdfGO);
            }
        }

        private void DestroyVideoGOs()
        {
            if (m_videoGO != null)
            {
                m_videoGO.SetActive(false);
                GameObjectUtil.Destroy(m_videoGO);
            }
            if (m_miniatureVideoGO != null) {
                m_miniatureVideoGO.SetActive(false);
                GameObjectUtil.Destroy(m_miniatureVideoGO);
            }
        }

        /// <summary>
        /// Used by every type set-up, so the placeholder is removed once a document view is chosen.
        /// </summary>
        private void DestroyMiniatureFileNotFoundGO()
        {
            if (m_miniatureFileNotFoundGO != null) {
                m_miniatureFileNotFoundGO.SetActive(false);
                GameObjectUtil.Destroy(m_miniatureFileNotFoundGO);
            }
        }
    }
}
