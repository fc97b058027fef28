// Stand-in for Paroxe.PdfRenderer.Internal.Viewer.PDFViewerInternal (the PDF renderer is not here): the viewer's parts the code reaches.
using UnityEngine;

namespace Paroxe.PdfRenderer.Internal.Viewer
{
    public class PDFViewerInternal
    {
        public Transform Overlay;
    }
}
