using Script.General;
using Script.General.Managers;
using Script.IHM.Desktop;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

namespace Script
{
    /// <summary>
    /// Represents an instance of a tool in the ToolBox.
    /// </summary>
    public class ToolBoxItem : MonoBehaviour
    {
        /// <summary>
        /// Reference on the toolbox category of this object
        /// </summary>
        [SerializeField] private ToolBoxCategory m_category;

        /// <summary>
        /// The background of the toolbox item.
        /// </summary>
        [SerializeField] private Image m_image;

        /// <summary>
        /// The translation unit database
        /// </summary>
        [SerializeField] private string m_tableName;

        /// <summary>
        /// The translation key for translation
        /// </summary>
        [SerializeField] private string m_tableKey;

        /// <summary>
        /// The tool attached. A tool is the instance of an object (exemple talbeau /dosimetre).
        /// </summary>
        [SerializeField] private GameObject m_tool;

        /// <summary>
        /// The color to use when the tool is active.
        /// </summary>
        [SerializeField] private Color m_activeColor;

        /// <summary>
        /// The color to use when the tool is inactive.
        /// </summary>
        [SerializeField] private Color m_inactiveColor;

        /// <summary>
        /// The button.
        /// </summary>
        [SerializeField] private Button m_button;

        /// <summary>
        /// Sets whether the tool is a non multipliable tool (true) or not
        /// </summary>
        public bool m_isNotMultiable = false;

        private void Start()
        {
            if (Application.isPlaying)
            {
                // The same handlers are used for both room and lobby events, so tools that cannot
                // be multiplied are shown red or white whenever those events fire.
                PhotonNetworkManager.Instance.RegisterToRoomEvents(DisableNonMultiableTools, ReEnableNonMultiableTools);
                PhotonNetworkManager.Instance.RegisterToLobbyEvents(DisableNonMultiableTools, ReEnableNonMultiableTools);

                // The licence check at startup runs with no notification; a tool without access
                // only turns grey and has its button disabled.
                CheckIfFeatureLicenseGivesAccess(sendTempNotification: false);
            }
        }

        /// <summary>
        /// The table key doubles as the licence feature identifier, so renaming a key changes which
        /// licence check it is held to.
        /// </summary>
        private bool CheckIfFeatureLicenseGivesAccess(bool sendTempNotification)
        {
            // The general learning licence is checked first; the dosimeter only needs the extra
            // dosimetry flag once that check has passed.
            if (!GlobalManager.Instance.LearningManager.ObjectHasLicensePermits(m_tableKey))
            {
                if (sendTempNotification)
                {
                    NotificationManager.Get().CreateTemporaryNotification(
                        LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), 6);
                }

                DeactivateCell();
                m_image.color = Color.grey;
                return false;
            }

            // Dosimeter license
            if (m_tableKey == "Dosimeter Tool")
            {
                if (LicenseGlobalManager.Instance.FeaturesManager.DosimetryFlag)
                {
                    return true;
                }

                if (sendTempNotification)
                {
                    NotificationManager.Get().CreateTemporaryNotification(
                        "Licence dosimétrie non détectée, le dosimètre ne peut pas être utilisé", 6);
                }

                DeactivateCell();
                m_image.color = Color.grey;
                return false;
            }

            return true;
        }
        
        private void DisableNonMultiableTools()
        {
            if (m_isNotMultiable)
            {
                m_image.color = Color.red;
            }
        }

        private void ReEnableNonMultiableTools()
        {
            if (m_isNotMultiable)
            {
                m_image.color = Color.white;
            }
        }
        
        private void DeactivateCell()
        {
            m_button.enabled = false;
        }

        /// <summary>
        /// Method called when the background tool image is clicked. It will display / hide the tool associated.
        /// </summary>
        public void OnClicked()
        {
            if (!m_tool)
            {
                Debug.LogError("No tool set in ToolBoxItem " + m_tableKey);
                return;
            }

            if (m_tool.activeSelf)
            {
                DeactivateToolboxItem();
                return;
            }
            
            ActivateTool();
        }

        /// <summary>
        /// Method used to activate the fair tool.
        /// </summary>
        private void ActivateTool()
        {
            m_tool.SetActive(true);

            // In desktop mode the tool is moved to the last sibling so that it draws above the
            // other tools in the UI.
            if (!VSPlayer.Instance.IsVRMode())
            {
                m_tool.transform.SetAsLastSibling();
            }

            m_image.color = m_activeColor;
        }

        /// <summary>
        /// Method used to desactivate the fair tool.
        /// </summary>
        private void DeactivateToolboxItem()
        {
            // Hover on the desktop tool panel is ended before the tool is hidden, so the toolbar
            // does not stay in a hovered state.
            VSPlayer.Instance.GetDesktopToolbar().EndToolPanelHovering();

            m_tool.SetActive(false);
            m_image.color = m_inactiveColor;
        }

        private void HideToolTip()
        {
            CanvasToolTip.Instance.HideToolTip();
        }

        // Initialize the Tooltip to display on the tool
        private void InitializeTooltip()
        {
            CanvasToolTip canvasToolTip = CanvasToolTip.Instance;

            if (!m_tableKey.IsNullOrEmpty() && !m_tableName.IsNullOrEmpty())
            {
                canvasToolTip.ShowLocalizedToolTip(this.transform, m_tableName, m_tableKey);
            }
        }

        /// <summary>
        /// Method called when the mouse pointer is hovering the background image.
        /// </summary>
        public virtual void OnMouseEnterCell()
        {
            InitializeTooltip();
        }

        /// <summary>
        /// Method called when the mouse pointer is hovering off the background image.
        /// </summary>
        public virtual void OnMouseExitCell()
        {
            HideToolTip();
        }

        /// <summary>
        /// Method used to set the toolboxItem inactive.
        /// </summary>
        public void SetInactive()
        {
            if (!m_tool.activeSelf) return;
            DeactivateToolboxItem();
        }

        /// <summary>
        /// Method used to obtain the table key of a toolbox item.
        /// </summary>
        /// <returns></returns>
        public string GetTableKey()
        {
            return m_tableKey;
        }

        /// <summary>
        /// Method used to obtain a gameobject instance in a prefab format.
        /// </summary>
        /// <returns></returns>
        public GameObject GetToolInstantiated()
        {
            return m_tool;
        }

        /// <summary>
        /// Method used to set the toolboxItem active.
        /// </summary>
        public void SetActive()
        {
            if (m_tool.activeSelf) return;
            ActivateTool();
        }
    }
}
