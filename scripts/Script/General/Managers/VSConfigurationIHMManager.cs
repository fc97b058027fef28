using Script.CONFIGURATION;
using UnityEngine;

namespace Script.General.Managers
{
    /// <summary>
    /// The configuration screen's root in the scene: it registers with the configuration manager
    /// when it wakes, so the menus and tools reach the configuration menu through it.
    /// </summary>
    public class VSConfigurationIHMManager : MonoBehaviour
    {
        [SerializeField] private ConfigurationMenu m_configurationMenu;

        /// <summary> Whether the configuration menu is on screen. </summary>
        public bool IsMainUiDisplayed => GetConfigurationMenu() && m_configurationMenu.gameObject.activeInHierarchy;

        private void Awake()
        {
            if (GlobalManager.Instance && GlobalManager.Instance.ConfigManager != null)
            {
                GlobalManager.Instance.ConfigManager.RegisterIhm(this);
            }
        }

        public ConfigurationMenu GetConfigurationMenu()
        {
            if (!m_configurationMenu)
            {
                m_configurationMenu = GetComponentInChildren<ConfigurationMenu>(true);
            }

            return m_configurationMenu;
        }
    }
}
