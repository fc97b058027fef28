/*
 * Shows imported PDFs on a tablet as a list of NameGroupPdf rows and opens the chosen one in a
 * PDFViewer panel. Awake takes the path list from FileLoaderManager, and Start builds one row per
 * path. Update rebuilds the rows whenever the list's count differs from the count recorded at the
 * last build. Loading sets m_index, the viewer FilePath and the title, then loads in a coroutine
 * at the end of the frame. NextDocument cycles through the list.
 */
using System.Collections;
using System.Collections.Generic;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using Paroxe.PdfRenderer;
using Paroxe.PdfRenderer.Internal.Viewer;


public class TabletPDFBehaviour : MonoBehaviour
{
    [SerializeField] public List<string> m_listPDFPaths;
    [SerializeField] public GameObject m_nameGroupPrefab;
    [SerializeField] private Transform m_contentTransform;
    [SerializeField] private GameObject m_pdfViewerPanel;
    [SerializeField] private GameObject m_listViewerPanel;
    [SerializeField] public PDFViewerLeftPanel m_leftPanel;
    [SerializeField] public TextMeshPro m_pdfTitle;
    private int m_updatedCount;
    
    public List<GameObject> m_instanciedGroups = new List<GameObject>();
    private int m_index;

    [SerializeField] public PDFViewer m_pdfViewer;
    
    void Awake()
    {
        m_listPDFPaths = FileLoaderManager.Instance.ImportedPdfPath;
        // This is the count Update compares against; InstantiateNamesAsGroup updates it after each
        // build.
        m_updatedCount = m_listPDFPaths.Count;
    }

    
    void Start()
    {
        InstantiateNamesAsGroup();
    }

    public void SwitchToFiles()
    {
        m_pdfViewerPanel.SetActive(false);
        m_listViewerPanel.SetActive(true);
    }

    public void SwitchToView()
    {
        m_listViewerPanel.SetActive(false);
        m_pdfViewerPanel.SetActive(true);

        if (m_pdfViewer)
        {
            // Hides the viewer's internal overlay each time the view panel is shown.
            m_pdfViewer.m_Internal.Overlay.gameObject.SetActive(false);
        }
    }

    public void NextDocument()
    {
        m_index++;
        // Wraps around: with 3 paths, index 2 goes back to 0. An empty list still fails when
        // indexed below.
        if (m_index >= m_listPDFPaths.Count)
        {
            m_index = 0;
        }
        
        LoadDocumentFromPath(m_listPDFPaths[m_index]);
    }

    private void InstantiateNamesAsGroup()
    {
        foreach (var  path in m_listPDFPaths)
        {
            GameObject newGroup = Instantiate(m_nameGroupPrefab, m_contentTransform);
            m_instanciedGroups.Add(newGroup);
            newGroup.GetComponent<NameGroupPdf>().SetPath(path);
            newGroup.GetComponent<NameGroupPdf>().SetBehaviour(this);
        }
        m_updatedCount = m_listPDFPaths.Count;
    }
    
    public void LoadDocumentFromPath(string path)
    {
        // IndexOf gives -1 for a path that is not in the list, so a later NextDocument starts from
        // 0.
        m_index = m_listPDFPaths.IndexOf(path);
        m_pdfViewer.FilePath = path;
        SetPdfName(path);
        StartCoroutine(LoadDocument());
    }

    IEnumerator LoadDocument()
    {
        // Loading is deferred to the end of the current frame, after FilePath and the title have
        // been set.
        yield return new WaitForEndOfFrame();
        m_pdfViewer.LoadDocument(0);
    }

    
    private void Update()
    {
        // Only a change in count triggers a rebuild; replacing a path while keeping the count
        // leaves the old rows.
        if (m_updatedCount != m_listPDFPaths.Count)
        {
            RefreshList();
        }
    }
    
    public void RefreshList()
    {
        foreach (var  group in m_instanciedGroups)
        {
            // Destroy takes effect at the end of the frame, while the new rows are created right
            // away.
            Destroy(group);
        }
        m_instanciedGroups.Clear();
        InstantiateNamesAsGroup();
    }

    public void SetListViewerPanelsTest(GameObject listPanel, GameObject pdfPanel)
    {
        m_listViewerPanel = listPanel;
        m_pdfViewerPanel = pdfPanel;
    }

    public void SetPdfName(string pdfName)
    {
        m_pdfTitle.text = GetPdfNameFromPath(pdfName);
    }

    string GetPdfNameFromPath(string path)
    {
        // Takes the text after the last backslash: "C:\docs\a.pdf" gives "a.pdf". With no
        // backslash, LastIndexOf gives -1, the index becomes 0, and the whole path is returned.
        int index = path.LastIndexOf('\\') + 1;
        return path.Substring(index);
    }
}
