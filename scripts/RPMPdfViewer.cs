/*
 * Shows a PDF tutorial in a PDFViewer, opens it at a configured page and switches between French
 * and English files when the user configuration changes. The configuration event is subscribed
 * only while the component is enabled. Start jumps to the page at once if the document is loaded;
 * otherwise it checks once per second until it is. A language change points the viewer at an
 * absolute path and reloads it at the end of the frame.
 */
using Paroxe.PdfRenderer;
using Script.General.Managers;
using System.Collections;
using System.IO;
using UnityEngine;
using VS;

public class RPMPdfViewer : MonoBehaviour
{
    [SerializeField] PDFViewer m_pdfViewer;
    [SerializeField] int m_startingPage;

    string m_currentLanguage = "";

    string m_pathToPdfEN = "";
    string m_pathToPdfFR = "";

    private void Awake()
    {
        // Both paths are built once here, so the language handler only has to choose between them.
        m_pathToPdfEN = Path.Combine(Application.streamingAssetsPath, "PDFs/Tuto_avatar_V3_en.pdf");
        m_pathToPdfFR = Path.Combine(Application.streamingAssetsPath, "PDFs/Tuto_avatar_V3_fr.pdf");
    }
    private void OnEnable()
    {
        ConfigurationManager configurationManager = GlobalManager.Instance.ConfigManager;
        configurationManager.OnUserConfigurationUpdated += AdaptPDFToCurrentLanguage;
    }
    private void OnDisable()
    {
        ConfigurationManager configurationManager = GlobalManager.Instance.ConfigManager;
        configurationManager.OnUserConfigurationUpdated -= AdaptPDFToCurrentLanguage;
    }

    // Start is called before the first frame update
    void Start()
    {
        if (m_pdfViewer.IsLoaded)
            m_pdfViewer.GoToPage(m_startingPage);
        else
            StartCoroutine(SwitchPage());
    }

    IEnumerator SwitchPage()
    {
        // Not loaded? wait until load completed
        while (!m_pdfViewer.IsLoaded)
        {
            // Checks once per second rather than every frame.
            yield return new WaitForSeconds(1.0f);
        }

        m_pdfViewer.GoToPage(m_startingPage);
    }
    void AdaptPDFToCurrentLanguage(ConfigurationManager configurationManager)
    {
        // m_currentLanguage starts empty, so the first update always loads a file. Repeating the
        // same language does nothing.
        if (m_currentLanguage != configurationManager.Langue)
        {
            m_currentLanguage = configurationManager.Langue;

            m_pdfViewer.FileSource = PDFViewer.FileSourceType.FromAbsolutePath;
            // For any other language the previous FilePath is kept, and the document is still
            // reloaded from it.
            if (configurationManager.Langue == "FRANCAIS")
                m_pdfViewer.FilePath = m_pathToPdfFR;
            else if (configurationManager.Langue == "ENGLISH")
                m_pdfViewer.FilePath = m_pathToPdfEN;

            StartCoroutine(LoadDocument());
        }
    }
    IEnumerator LoadDocument()
    {
        // Loading waits until the end of the frame that set the new path.
        yield return new WaitForEndOfFrame();
        m_pdfViewer.LoadDocument();
    }
}
