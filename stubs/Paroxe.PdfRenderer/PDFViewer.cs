// Stand-in for Paroxe.PdfRenderer.PDFViewer (the PDF renderer is not here): a plain viewer that renders
// nothing. LoadDocument finds the file (by absolute path, or under the streaming assets) and is then
// loaded; it keeps the page and zoom it is sent to, and tells OnSaveableSessionChanges when they change.
using System;
using System.IO;
using Paroxe.PdfRenderer.Internal.Viewer;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFViewer : MonoBehaviour
    {
        public enum FileSourceType
        {
            FromAbsolutePath,
            ExternalStreamingAsset
        }

        public static event Action<PDFViewer> OnSaveableSessionChanges;

        private int m_currentPageIndex;
        private float m_zoomFactor = 1f;

        public PDFViewerInternal m_Internal = new PDFViewerInternal();

        public FileSourceType FileSource { get; set; } = FileSourceType.FromAbsolutePath;
        public string FilePath { get; set; }
        public bool IsLoaded { get; private set; }

        public int CurrentPageIndex => m_currentPageIndex;

        public float ZoomFactor
        {
            get => m_zoomFactor;
            set
            {
                m_zoomFactor = value;
                OnSaveableSessionChanges?.Invoke(this);
            }
        }

        private void Awake()
        {
            if (!m_Internal.Overlay) m_Internal.Overlay = new GameObject("Overlay", typeof(RectTransform)).transform;
            m_Internal.Overlay.SetParent(transform, false);
        }

        public void LoadDocument(int pageIndex = 0)
        {
            string path = FileSource == FileSourceType.ExternalStreamingAsset
                ? Path.Combine(Application.streamingAssetsPath, FilePath ?? "")
                : FilePath;
            IsLoaded = !string.IsNullOrEmpty(path) && File.Exists(path);
            if (!IsLoaded)
            {
                Debug.LogError($"PDFViewer: no document at '{path}'.");
                return;
            }
            m_currentPageIndex = Math.Max(0, pageIndex);
        }

        public void GoToPage(int pageIndex)
        {
            if (!IsLoaded) return;
            m_currentPageIndex = Math.Max(0, pageIndex);
            OnSaveableSessionChanges?.Invoke(this);
        }
    }
}
