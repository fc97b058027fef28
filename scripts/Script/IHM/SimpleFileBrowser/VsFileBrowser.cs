/*
 * Extends the SimpleFileBrowser FileBrowser with static factories that load three browser prefabs
 * from Resources: world, resizable world and overlay. Each prefab is cached in a static field
 * after its first load, so later calls only instantiate it. The overlay instance is sent to
 * another display once power-wall mode has been started. Instances can also be given an action for
 * an optional to-overlay button.
 */
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM.SimpleFileBrowser
{
    using FileBrowser = global::SimpleFileBrowser.FileBrowser;
    /// <summary>
    /// Surcharge pour instancier notre propre prefab custom.
    /// </summary>
    public class VsFileBrowser : FileBrowser
    {
        /// <summary>
        /// Resources.Load paths, relative to a Resources folder and written without file extension.
        /// </summary>
        private const string RESOURCES_WORLD_PREFAB_ASSET_PATH = "UI/FileBrowser/SimpleFileBrowserCanvas WorldVariant";
        private const string RESOURCES_RESIZABLE_WORLD_PREFAB_ASSET_PATH = "UI/FileBrowser/SimpleFileBrowserCanvas WorldVariant ResizableVariant";
        private const string RESOURCES_OVERLAY_PREFAB_ASSET_PATH = "UI/FileBrowser/SimpleFileBrowserWithBackground";

        /// <summary>
        /// Static caches shared across all callers. Unity's implicit bool is false for null or
        /// destroyed objects, and either case triggers a reload.
        /// </summary>
        private static GameObject s_resourcesWorldPrefab;
        private static GameObject s_resourcesOverlayPrefab;
        private static GameObject s_resourcesResizableWorldPrefab;

        [SerializeField]
        private Button m_toOverlayButton;

        public static GameObject InstantiateWorldFileBrowser()
        {
            if (!s_resourcesWorldPrefab)
            {
                s_resourcesWorldPrefab = Resources.Load<GameObject>(RESOURCES_WORLD_PREFAB_ASSET_PATH);
            }
            // Unparented instance; the overload below places the copy under the given parent.
            return Instantiate(s_resourcesWorldPrefab);
        }
        public static GameObject InstantiateWorldFileBrowser(Transform parent)
        {
            if (!s_resourcesWorldPrefab)
            {
                s_resourcesWorldPrefab = Resources.Load<GameObject>(RESOURCES_WORLD_PREFAB_ASSET_PATH);
            }
            return Instantiate(s_resourcesWorldPrefab, parent);
        }

        public static GameObject InstantiateResizableWorldFileBrowser(Transform parent)
        {
            if (!s_resourcesResizableWorldPrefab)
            {
                s_resourcesResizableWorldPrefab = Resources.Load<GameObject>(RESOURCES_RESIZABLE_WORLD_PREFAB_ASSET_PATH);
            }
            return Instantiate(s_resourcesResizableWorldPrefab, parent);
        }
        
        public static GameObject InstantiateOverlayFileBrowser()
        {
            if (!s_resourcesOverlayPrefab)
            {
                s_resourcesOverlayPrefab = Resources.Load<GameObject>(RESOURCES_OVERLAY_PREFAB_ASSET_PATH);
            }
            GameObject instance = Instantiate(s_resourcesOverlayPrefab);
            // Canvas.targetDisplay is zero-based, so 1 routes the overlay to the second display.
            if (InputManager.IsPowerWallModeStartedOnce())
            {
                instance.GetComponent<Canvas>().targetDisplay = 1;
            }
            return instance;
        }
        public void DefineToOverlayButtonAction(UnityEngine.Events.UnityAction buttonAction)
        {
            // Prefabs without the button ignore the call. Listeners are never removed here, so
            // repeated calls stack actions on the button.
            if (!m_toOverlayButton) { return; }

            m_toOverlayButton.onClick.AddListener(buttonAction);
        }
    }
}
