/*
 * Drives the list entry for an annotation document placed in the scene. It labels the entry, picks
 * a PDF, image or video icon, and teleports the user in front of the document. It also shows or
 * hides the document's GameObject and keeps the two eye icons in step with it. The document is
 * read from the base class's TargetObject, so TargetObject must hold an AnnotationImportedDocument
 * before the teleport is used. Deletion is passed on to the vignette manager.
 */
using Script.General.Managers;
using Script.IHM.Desktop;
using Script.Interfaces;
using Script.Tools.Annotation;
using Script.Vignettes;
using UnityEngine;

namespace Script.Tools.Import
{
    public class AnnotationImportedDocumentVignette : SelectableViewportVignette
    {
        [SerializeField] private BaseTooltip m_baseTooltip;
        [SerializeField] private GameObject m_pdfIcon;
        [SerializeField] private GameObject m_imageIcon;
        [SerializeField] private GameObject m_videoIcon;
        [SerializeField] private GameObject m_eyeVisibleIcon;
        [SerializeField] private GameObject m_eyeHiddenIcon;

        /// <summary>
        /// Direct cast: it throws InvalidCastException if TargetObject holds another type, and
        /// gives null when TargetObject is null.
        /// </summary>
        private AnnotationImportedDocument AnnotationImportedDocument => (AnnotationImportedDocument)TargetObject;

        protected ImportMenuBehaviour m_menuImport => (ImportMenuBehaviour)Menu;

        /// <summary>
        /// The label shows only the file name, while the tooltip falls back to the full path.
        /// </summary>
        public void SetPath(string path)
        {
            SetEllipsis(path)
                ;
            if (m_baseTooltip)
                m_baseTooltip.SetFallbackText(path);
        }

        private void SetEllipsis(string str)
        {
            // Keeps the text after the last separator; with no separator, LastIndexOf gives -1 and
            // the whole string is kept. For example, "docs/report.pdf" with '/' gives start 5 and
            // length 15-4-1=10, so the result is "report.pdf".
            string labelName = str.Substring(str.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1,
                str.Length - str.LastIndexOf(System.IO.Path.DirectorySeparatorChar) - 1);
            SetLabelName(labelName);
        }



        public override void ButtonTeleportToTarget()
        {
            Transform playerTransform = AnnotationImportedDocument.transform;
            Vector3 position = playerTransform.position;
            // Places the user 1.5 units behind the document along its negative forward axis,
            // facing the document's own position.
            Vector3 destination = position + playerTransform.forward * -1 * 1.5f;
            Vector3 toFace = position;

            GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(
                destination,
                toFace,
                AnnotationImportedDocument.gameObject,
                "",
                (General.AppState.PossibleStates)AnnotationImportedDocument.GetAppState()
            );
        }

        public override void ConfirmDeleteTarget()
        {
            GlobalManager.Instance.VignetteGestionManager.DeleteAnnotationImportedDocumentVignette(this);
        }

        public void InitializeDocument(AnnotationImportedDocument document)
        {
            // The label comes from the annotation name, not a path. A document type outside these
            // three cases leaves every icon as it was.
            SetLabelName(document.AnnotationName);
            switch (document.DocumentType)
            {
                case DocumentType.Image:
                    m_pdfIcon.SetActive(false);
                    m_imageIcon.SetActive(true);
                    m_videoIcon.SetActive(false);
                    break;
                case DocumentType.Pdf:
                    m_pdfIcon.SetActive(true);
                    m_imageIcon.SetActive(false);
                    m_videoIcon.SetActive(false);
                    break;
                case DocumentType.Video:
                    m_pdfIcon.SetActive(false);
                    m_imageIcon.SetActive(false);
                    m_videoIcon.SetActive(true);
                    break;
            }
        }

        public override void ButtonToggleTargetVisibility()
        {
            if (TargetObject is MonoBehaviour monoBehaviour)
            {
                // Flips the target's own active flag based on activeInHierarchy. Under an inactive
                // parent, the target is therefore set active but stays hidden.
                monoBehaviour.gameObject.SetActive(!monoBehaviour.gameObject.activeInHierarchy);
            }
            RefreshEyeIcons();
        }

        private void RefreshEyeIcons()
        {
            // The eye icons mirror activeInHierarchy. If the target is not a MonoBehaviour, they
            // are left unchanged.
            if (TargetObject is MonoBehaviour monoBehaviour)
            {
                bool isVisible = monoBehaviour.gameObject.activeInHierarchy;
                m_eyeVisibleIcon.SetActive(isVisible);
                m_eyeHiddenIcon.SetActive(!isVisible);
            }
        }

        /// <summary>
        /// Refreshing on each enable picks up visibility changes made while this vignette was
        /// inactive.
        /// </summary>
        private void OnEnable()
        {
            RefreshEyeIcons();
        }

        protected override void Start()
        {
            RefreshEyeIcons();
        }

        public override bool EyeIconStatusIsDisplayed()
        {
            // Reads the visible icon's activeInHierarchy, so this is also false whenever the
            // vignette itself is inactive.
            return m_eyeVisibleIcon.activeInHierarchy;
        }

        public override void ForceToggleTargetVisibility(bool b)
        { 
            if (TargetObject is MonoBehaviour monoBehaviour)
            {
                monoBehaviour.gameObject.SetActive(b);
            }
            RefreshEyeIcons();
        }
    }
}
