// Stand-in for Paroxe.PdfRenderer.Internal.Viewer.PDFViewerLeftPanel (the PDF renderer is not here): the side panel, open or closed.
using UnityEngine;

namespace Paroxe.PdfRenderer.Internal.Viewer
{
    public class PDFViewerLeftPanel : MonoBehaviour
    {
        private bool m_opened;

        public void SetOpened(bool opened)
        {
            m_opened = opened;
        }
    }
}
