/*
 * Drives the segmentation panel: it gates the panel's tabs on the segmentation license and shows a
 * spinning loading overlay while a segmentation runs. Start first reads the license flag from the
 * LicenseGlobalManager singleton, then blocks the four tabs or opens the start menu. It then
 * subscribes to the SegmentationManager start and complete events and applies the manager's
 * current progress state at once, so the overlay is right even if the panel opens mid-run.
 * OnDestroy removes both subscriptions. OpenEditionTab is the entry point other code uses to jump
 * to the edition menu for an item.
 */
using Script.IHM;
using Script.Licensing.Cryptlex;
using Script.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Script.Segmentation
{
    public class PanelSegmentationBehaviour : MonoBehaviour
    {
        [SerializeField] private MenuWithTabsGenerator m_menuWithTabsGenerator;
        [SerializeField] private Button m_shapeTab;
        [SerializeField] private Button m_editionTab;
        [SerializeField] private Button m_managementTab;
        [SerializeField] private Button m_predefinedTab;
        [SerializeField] private GameObject m_noLicensePanel;
        [SerializeField] private GameObject m_startMenu;
        [SerializeField] private SegmentationEditionMenuBehaviour m_editionMenu;

        [SerializeField] private GameObject m_loading;
        [SerializeField] private GameObject m_loadingIcon;
        [SerializeField] private VRButton   m_cancelBtn;

        /// <summary>
        /// Degrees added to the loading icon on each frame, around its forward axis, while the
        /// overlay is active in the hierarchy.
        /// </summary>
        private const  float m_loadingRotationSpeed             = -3f;
        /// <summary>
        /// Stays false unless a LicenseGlobalManager exists and its features manager reports the
        /// segmentation flag; InitLicense reads it right after
        /// InitializeImport3DModelsBasedOnLicense sets it.
        /// </summary>
        private        bool  m_hasSegmentationLicensePermits = false;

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
                // Without the permit, each of the four tabs is blocked and shows the ("Tablette",
                // "NoSegmentationLicense") message when clicked, and the start menu is never
                // navigated to.
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_shapeTab, ("Tablette", "NoSegmentationLicense"));
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_editionTab, ("Tablette", "NoSegmentationLicense"));
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_managementTab, ("Tablette", "NoSegmentationLicense"));
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_predefinedTab, ("Tablette", "NoSegmentationLicense"));
            }
            else
            {
                m_menuWithTabsGenerator.Navigate(m_startMenu.gameObject);
            }

            m_noLicensePanel.SetActive(!m_hasSegmentationLicensePermits);
        }


        private void InitializeImport3DModelsBasedOnLicense()
        {
            LicenseGlobalManager licenseGlobalManager = LicenseGlobalManager.Instance;
            // Unity's overloaded bool check also counts a destroyed manager as missing, so the
            // flag keeps its false default and every tab is blocked.
            if (!licenseGlobalManager)
            {
                DebugUtil.Log(LogType.Log, "[DEBUG LICENSE] No LicenseGlobalManager found");
                return;
            }

            m_hasSegmentationLicensePermits = licenseGlobalManager &&
                                   licenseGlobalManager.FeaturesManager.SegmentationFlag;
        }


        private void InitSegmentation()
        {
            SegmentationManager segmentationManager = SegmentationManager.Instance;
            segmentationManager.OnStartSegmentation += OnStartSegmentation;
            segmentationManager.OnCompleteSegmentation += OnCompleteSegmentation;

            // A segmentation already running when the panel starts is treated as a reload, so the
            // overlay is shown without its cancel button.
            if (segmentationManager.isSegmentationInProgress) {
                OnStartSegmentation(true);
            }
            else {
                OnCompleteSegmentation();
            }
        }

        private void OnStartSegmentation(bool isReload) {
            m_loading.SetActive(true);
            // The cancel button shows only for a run this panel saw start (isReload false), and is
            // hidden when the run was already in progress.
            m_cancelBtn.gameObject.SetActive(!isReload);
        }

        private void OnCompleteSegmentation() {
            m_loading.SetActive(false);
        }
 
        private void OnDestroy()
        {
            SegmentationManager segmentationManager = SegmentationManager.Instance;
            // Both handlers are removed from the singleton so that it never calls back into a
            // destroyed panel.
            segmentationManager.OnStartSegmentation -= OnStartSegmentation;

            segmentationManager = SegmentationManager.Instance;
            segmentationManager.OnCompleteSegmentation -= OnCompleteSegmentation;
        }

        private void Update() {
            if (m_loading.activeInHierarchy)
            {
                m_loadingIcon.transform.Rotate(Vector3.forward, m_loadingRotationSpeed);
            }
        }

        /// <summary>
        /// Gives the item to the edition menu before navigating so the menu opens on it. It also
        /// overwrites m_startMenu, so later reads of that field get the edition menu rather than
        /// the inspector value.
        /// </summary>
        public void OpenEditionTab(SegmentationItemBehaviour segmentationItem)
        {
            m_editionMenu.CurrentSegmentationItem = segmentationItem;
            m_startMenu                        = m_editionMenu.gameObject;
            m_menuWithTabsGenerator.Navigate(m_startMenu.gameObject);
        }
        
    }
}
