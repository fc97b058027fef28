/*
 * Keeps a PDF viewer showing the document for the user's language and opens it at a set page.
 * While enabled, it listens for user configuration updates. When the language changes, it points
 * the viewer at the French or English file under StreamingAssets and reloads it at the end of the
 * frame. At start it goes to the starting page at once if the document is loaded; otherwise it
 * checks once per second until it is.
 */
using Script.General.Managers;
using System.Collections;
using UnityEngine;

namespace Script
{
    public class LocalizePdfViewer : MonoBehaviour
    {
        [SerializeField] private Paroxe.PdfRenderer.PDFViewer m_pdfViewer;
        [SerializeField] private string m_pathToPdfEN = "";
        [SerializeField] private string m_pathToPdfFR = "";
        [SerializeField] private int m_startingPage;

        /// <summary>
        /// Starts empty so that the first configuration update with a non-empty language counts as
        /// a change and loads a document.
        /// </summary>
        private string m_currentLanguage="";
    
        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable means only enabled instances react,
            // and no handler stays on the manager.
            GlobalManager.Instance.ConfigManager.OnUserConfigurationUpdated += AdaptPDFToCurrentLanguage;
        }

        private void OnDisable()
        {
            GlobalManager.Instance.ConfigManager.OnUserConfigurationUpdated -= AdaptPDFToCurrentLanguage;
        }

        private void Start()
        {
            if(m_pdfViewer.IsLoaded)
            {
                m_pdfViewer.GoToPage(m_startingPage);
            }
            else
            {
                StartCoroutine(SwitchPage());
            }
        }

        private IEnumerator SwitchPage()
        {
            while (!m_pdfViewer.IsLoaded)
            {
                yield return new WaitForSeconds(1);
            }

            m_pdfViewer.GoToPage(m_startingPage);

        }


        private void AdaptPDFToCurrentLanguage(ConfigurationManager configurationManager)
        {
            if (m_currentLanguage != configurationManager.Langue)
            {
                // We check if the requested language is French or English                 
                m_currentLanguage = configurationManager.Langue;
                m_pdfViewer.FileSource = Paroxe.PdfRenderer.PDFViewer.FileSourceType.ExternalStreamingAsset;
                // Any language other than these two leaves FilePath as it was, but the document is
                // still reloaded below.
                if (configurationManager.Langue == "FRANCAIS")
                {
                    m_pdfViewer.FilePath = System.IO.Path.Combine(Application.streamingAssetsPath, m_pathToPdfFR);
                }
                else if (configurationManager.Langue == "ENGLISH")
                {
                    m_pdfViewer.FilePath = System.IO.Path.Combine(Application.streamingAssetsPath, m_pathToPdfEN);
                }
                StartCoroutine(LoadDocument());
            }         
        }

        IEnumerator LoadDocument()
        {
            // Need to wait for the end of the frame    
            yield return new WaitForEndOfFrame();
            m_pdfViewer.LoadDocument();
        }
    }
}
