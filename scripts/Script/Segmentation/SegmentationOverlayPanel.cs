/*
 * Drives the segmentation overlay. On Start it first applies the license: without the segmentation
 * feature all four tabs are blocked with a message and the no-license panel is shown, otherwise
 * the start menu opens. It then subscribes to the SegmentationManager's start and complete events
 * so that a loading overlay with a spinning icon follows the segmentation state. It also matches
 * that overlay to whatever state the manager is already in. OnDestroy removes the same handlers.
 */
using Script.General.Managers;
using Script.IHM;
using Script.Licensing.Cryptlex;
using UnityEngine;
using UnityEngine.UI;
using Script.Util;


namespace Script.Segmentation
{
    public class SegmentationOverlayPanel : MonoBehaviour
    {
        private const float LOADING_ROTATION_SPEED = -3f;

        [SerializeField] private MenuWithTabsGenerator m_menuWithTabsGenerator;

        [SerializeField] private Button m_shapeTab;
        [SerializeField] private Button m_editionTab;
        [SerializeField] private Button m_managementTab;
        [SerializeField] private Button m_predefinedTab;

        [SerializeField] private GameObject m_noLicensePanel;
        [SerializeField] private GameObject m_startMenu;
        [SerializeField] private SegmentationEditionMenu m_editionMenu;
        [SerializeField] private GameObject m_loading;
        [SerializeField] private GameObject m_loadingIcon;
        [SerializeField] private VRButton m_cancelBtn;
        
        private bool m_hasSegmentationLicensePermits;
        private SegmentationManager m_segmentationManager;

        private void Start()
        {
            InitLicense();
            
            InitSegmentation();
        }

        private void InitLicense()
        {
            InitializeImport3DModelsBasedOnLicense();

            if (!m_hasSegmentationLicensePermits)
            {
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_shapeTab, ("Tablette", "NoSegmentationLicense"));
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_editionTab, ("Tablette", "NoSegmentationLicense"));
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_managementTab, ("Tablette", "NoSegmentationLicense"));
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_predefinedTab, ("Tablette", "NoSegmentationLicense"));
            }
            else
                m_menuWithTabsGenerator.Navigate(m_startMenu.gameObject);

            m_noLicensePanel.SetActive(!m_hasSegmentationLicensePermits);
        }

        private void InitializeImport3DModelsBasedOnLicense()
        {
            LicenseGlobalManager licenseGlobalManager = LicenseGlobalManager.Instance;

            if (!licenseGlobalManager)
            {
                DebugUtil.Log(LogType.Error, "[DEBUG LICENSE] No LicenseGlobalManager found");
                return;
            }

            // If no LicenseGlobalManager exists, the early return leaves this flag at its default
            // false, so InitLicense treats the user as unlicensed.
            m_hasSegmentationLicensePermits = licenseGlobalManager && licenseGlobalManager.FeaturesManager.SegmentationFlag;
        }

        private void InitSegmentation()
        {
            m_segmentationManager = GlobalManager.Instance.SegmentationManager;
            m_segmentationManager.OnStartSegmentation += OnStartSegmentation;
            m_segmentationManager.OnCompleteSegmentation += OnCompleteSegmentation;

            // Syncs the overlay with a segmentation that was already running when the panel
            // started, passing isReload as true so the cancel button stays hidden.
            if (m_segmentationManager.isSegmentationInProgress)
                OnStartSegmentation(true);
            else
                OnCompleteSegmentation();
        }

        /// <summary>
        /// The cancel button is only offered for a fresh start, not for a reload.
        /// </summary>
        private void OnStartSegmentation(bool isReload)
        {
            m_loading.SetActive(true);
            m_cancelBtn.gameObject.SetActive(!isReload);
        }

        private void OnCompleteSegmentation()
        {
            m_loading.SetActive(false);
        }

        private void OnDestroy()
        {
            m_segmentationManager.OnStartSegmentation -= OnStartSegmentation;
            m_segmentationManager.OnCompleteSegmentation -= OnCompleteSegmentation;
        }

        private void Update()
        {
            // The spin is per frame, not per second: -3 degrees each frame gives about 180 degrees
            // per second at 60 fps.
            if (m_loading.activeInHierarchy)
                m_loadingIcon.transform.Rotate(Vector3.forward, LOADING_ROTATION_SPEED);
        }

        public void OpenEditionTab(SegmentationItem segmentationItem)
        {
            m_editionMenu.CurrentSegmentationItem = segmentationItem;
            
            // Replaces m_startMenu with the edition menu's object before navigating to it.
            m_startMenu = m_editionMenu.gameObject;
            m_menuWithTabsGenerator.Navigate(m_startMenu.gameObject);
        }
    }
}
