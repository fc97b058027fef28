/*
 * Registers a dosimeter panel with the dosimetry module's tool manager while the object is enabled
 * and withdraws it when disabled. Start does the first registration; each later OnEnable repeats
 * it, and OnDisable undoes it once Start has run. A panel with a tool passes true to the manager.
 * A panel without a tool passes false and also shows or hides the dosimeter object itself. A
 * miniature tool's panel only disables its dosimeter behaviour and is never registered.
 */
using Script.Dosimetry.Devices;
using UnityEngine;
using Script.General.Managers;
using VS.Interaction;

namespace Script.Dosimetry.UI
{
    public class DosimeterToolPanel : MonoBehaviour
    {
        [SerializeField] private DosimeterBehaviour m_dosimeterBehaviour;

        public DosimeterBehaviour DosimeterBehaviour => m_dosimeterBehaviour;

        [SerializeField] private ToolBehaviour m_toolBehaviour;

        /// <summary>
        /// Stays false until Start, so the first OnEnable, which Unity calls before Start, skips
        /// registration and Start registers once.
        /// </summary>
        private bool m_isInitialized;

        private void Start()
        {
            m_isInitialized = true;
            HandleRegistration();
        }

        private void OnEnable()
        {
            if (m_isInitialized)
            {
                HandleRegistration();
            }
        }

        private void OnDisable()
        {
            if (m_isInitialized)
            {
                HandleDeRegistration();
            }
        }

        private void HandleRegistration()
        {
            if (m_toolBehaviour)
            {
                // Returns before registering; HandleDeRegistration also skips miniatures, so
                // register and deregister stay paired.
                if (m_toolBehaviour.m_isMiniature)
                {
                    m_dosimeterBehaviour.enabled = false;
                    return;
                }

                GlobalManager.Instance.DosimetryModuleManager.ToolManager.RegisterDosimeter(this, true);
            }
            else
            {
                m_dosimeterBehaviour.gameObject.SetActive(true);
                GlobalManager.Instance.DosimetryModuleManager.ToolManager.RegisterDosimeter(this, false);
            }
        }

        public void HandleDeRegistration()
        {
            if (m_toolBehaviour)
            {
                if (!m_toolBehaviour.m_isMiniature)
                {
                    GlobalManager.Instance.DosimetryModuleManager.ToolManager.DestroyPreviousDosimeter(this, true);
                }
            }
            else
            {
                m_dosimeterBehaviour.gameObject.SetActive(false);
                GlobalManager.Instance.DosimetryModuleManager.ToolManager.DestroyPreviousDosimeter(this, false);
            }
        }

        /// <summary>
        /// Requires m_toolBehaviour to be set; destroying its GameObject also disables this panel
        /// if it sits under that object.
        /// </summary>
        public void DestroyTool()
        {
            Destroy(m_toolBehaviour.gameObject);
        }
    }
}
