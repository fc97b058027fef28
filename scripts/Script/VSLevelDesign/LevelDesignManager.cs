/*
 * Loads the project's level-design content and hands it to the 3D manager for display. Initialize
 * takes the level-design paths from the project infos, starts a coroutine per existing directory
 * that loads asset bundles and opens their scenes additively, and also runs the model import task
 * over the same paths. Two flags, m_assetBundlesReady and m_otherModelsReady, gate display: every
 * batch of results goes through OnItemsImportComplete, which accumulates items and passes the
 * pending list to Manager3D only once both flags are set. Root objects of loaded bundle scenes get
 * a LocationArea and have their renderers moved to the shared level-design material over several
 * frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Script.Util;
using Script._3DModelDisplay;
using Script.AnalyzingTools;
using Script.General.Managers;
using static Script.General.Project.ProjectReader;
using Script.Interaction.UI;
using Script.UserMovement;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using IO = System.IO;
using Object = UnityEngine.Object;

namespace Script.VSLevelDesign
{
    public class LevelDesignManager : VSGenericManager
    {
        /// <summary>
        /// Every item reported so far, kept after display; exposed through LevelDesignItems.
        /// </summary>
        private readonly List<Script._3DModelDisplay.VsImportItem.VsImportItem> m_levelDesignItems = new List<Script._3DModelDisplay.VsImportItem.VsImportItem>();
        /// <summary>
        /// Items reported but not yet shown; cleared each time they are handed to Manager3D.
        /// </summary>
        private readonly List<Script._3DModelDisplay.VsImportItem.VsImportItem> m_levelDesignItemsToBeDisplayed = new List<Script._3DModelDisplay.VsImportItem.VsImportItem>();

        /// <summary>
        /// Access the all objects of this scene for other referents.
        /// </summary>
        public List<Script._3DModelDisplay.VsImportItem.VsImportItem> LevelDesignItems => m_levelDesignItems;
        /// Default path where the experience model should be if using a projectPath
        public const string DEFAULT_RELATIVE_FOLDER = "LEVELDESIGN";

        /// <summary>
        /// Global manager instance.
        /// </summary>
        private readonly GlobalManager m_globalManager;
        /// <summary>
        /// Read from the global resources on every access.
        /// </summary>
        private Material LevelDesignMaterial => m_globalManager.GetResources().levelDesignMaterial;
        /// <summary>
        /// Set once the bundle side has nothing left to wait for: no existing directory, no bundle
        /// files, no scene started, or a scene handled in OnSceneLoaded.
        /// </summary>
        private bool m_assetBundlesReady;
        /// <summary>
        /// Set when the import task ends, whether it succeeded or failed.
        /// </summary>
        private bool m_otherModelsReady;

        /// <summary>
        /// Invoked on every OnItemsImportComplete call and once when there are no paths, so
        /// subscribers can see it more than once.
        /// </summary>
        public UnityAction OnInitializationComplete;

        /// <summary>
        /// The manager registers itself with the given GlobalManager on construction.
        /// </summary>
        public LevelDesignManager(GlobalManager instance)
        {
            m_globalManager = instance;
            m_globalManager.Register(this);
        }

        /// <summary>
        /// Initialize the VS tool (VS models, left menu buttons, ...)
        /// </summary>
        public override void Initialize()
        {
            // Tick timestamp used by the elapsed-time log lines.
            long startOfInit = AsyncUtil.NowTicks;

            List<string> levelDesignPaths = null;
            List<List<ProjectFileTags>> tagsList = null;
            List<ProjectFileInfo> projectInfos = m_globalManager.GetProjectInfos(ProjectFileNames.LevelDesign);

            // Paths are used only when both the info list and the resolved path names are
            // non-empty; otherwise levelDesignPaths stays null and the else branch completes at
            // once.
            if (!projectInfos.IsNullOrEmpty() && !m_globalManager.GetProjectPathName(projectInfos).IsNullOrEmpty())
            {
                // One tag list per project info, built in the same order as projectInfos.
                tagsList = new List<List<ProjectFileTags>>();
                foreach (ProjectFileInfo projectInfo in projectInfos)
                {
                    tagsList.Add(projectInfo.GetTags());
                }
                levelDesignPaths = m_globalManager.GetProjectPathName(projectInfos);
            }

            // Passed to the importer; no handler is attached to it here.
            Progress<(string path, float progress)> progression = new Progress<(string path, float progress)>();

            if (levelDesignPaths != null)
            {
                // If no path is an existing directory no bundle coroutine starts, so the bundle
                // side is marked ready here; otherwise the coroutine sets the flag itself.
                bool verifDontLoadJustAssetBundles = false;
                foreach(string verifPath in levelDesignPaths)
                {
                    if(IO.Directory.Exists(verifPath))
                    {
                        verifDontLoadJustAssetBundles = true;
                        GlobalManager.Instance.StartCoroutine(LoadAssetBundleAsync(verifPath));
                    }
                }
                if(!verifDontLoadJustAssetBundles)
                    m_assetBundlesReady = true;

                // The import runs over all paths, including the directories also scanned for asset
                // bundles.
                Task<List<Script._3DModelDisplay.VsImportItem.VsImportItem>> importTask = VSImporter.MultiImportItems(levelDesignPaths.ToArray(), true, true, Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.LevelDesign, allowConversion: true, canAddToModelDB: true, progress: progression, tags: tagsList);

                // A task that already finished is handled synchronously on the calling thread
                // instead of through a continuation.
                if (importTask.IsCompleted) // task was very quick
                {
                    // Since it completed, we just get the result like that.
                    Debug.Log(AsyncUtil.LogTimeString("[Level Design] Task completed. ", startOfInit, ""));
                    List<Script._3DModelDisplay.VsImportItem.VsImportItem> imports = importTask.Result;
                    m_otherModelsReady = true;
                    OnItemsImportComplete(imports);
                }
                else
                {
                    // ExecuteSynchronously runs the continuation on the thread that completes the
                    // timed task, without extra scheduling.
                    importTask.TimedTask("autoload import").ContinueWith(imports =>
                    {
                        // On failure the error is logged and the import counts as done with no
                        // models, so the completion still fires.
                        if (imports.Status != TaskStatus.RanToCompletion)
                        {
                              DebugUtil.Log(LogType.Error, $"[Level Design] There was an error loading files in {levelDesignPaths}.");
                              DebugUtil.Log(LogType.Error, $"[Level Design] See {imports.Exception}.");
                        }

                        Debug.Log(AsyncUtil.LogTimeString($"[Level Design] Import has finished", startOfInit, ""));


                        // A failed or cancelled import becomes an empty list, so pending bundle
                        // items can still be displayed.
                        List<Script._3DModelDisplay.VsImportItem.VsImportItem> importItems = imports.Status == TaskStatus.RanToCompletion ? imports.Result : new List<Script._3DModelDisplay.VsImportItem.VsImportItem>();
                        m_otherModelsReady = true;
                        OnItemsImportComplete(importItems);
                    }, TaskContinuationOptions.ExecuteSynchronously);
                }
            }
            else
            {
                // With no paths, initialization finishes with no items and nothing is sent to
                // Manager3D.
                Debug.Log($"[Level Design] No paths. ");
                Initialized = true;
                OnInitializationComplete?.Invoke();;
            }
        }
        
        /// <summary>
        /// Called once for the model import, once per loaded bundle scene, and once when the bundle
        /// side ends with no scene shown. Items wait in the to-display list until both flags are
        /// set; Initialized and the event fire on every call.
        /// </summary>
        private void OnItemsImportComplete(List<Script._3DModelDisplay.VsImportItem.VsImportItem> groups)
        {
            m_levelDesignItems.AddRange(groups);
            m_levelDesignItemsToBeDisplayed.AddRange(groups);

            // Logs the batch size and the first item's origin path when the batch is not empty.
            Debug.Log($"[LevelDesign] Initialization Complete ({groups.Count.ToString()}) {(groups.Count > 0 ? ": " + groups[0].OriginPath + "...": "")}");
            
            // Example: the import finishes first with 3 items while a bundle scene is still
            // loading, so they stay pending; when OnSceneLoaded reports 1 item and sets the bundle
            // flag, all 4 are displayed and the list is cleared.
            if (m_assetBundlesReady && m_otherModelsReady)
            {
                // Display and clear happen under the same lock, so the list is emptied right after
                // Manager3D receives it.
                lock (m_levelDesignItemsToBeDisplayed)
                {
                    GlobalManager.Instance.Manager3D.DisplayImportItems(m_levelDesignItemsToBeDisplayed);
                    m_levelDesignItemsToBeDisplayed.Clear();
                }
            }
            // Set on every call, even while items are still waiting for the other flag.
            Initialized = true;
            OnInitializationComplete?.Invoke();
        }
        
        public override void Destroy()
        {
            // Passing true also unloads every object loaded from the bundles.
            UnityEngine.AssetBundle.UnloadAllAssetBundles(true);
        }

        /// <summary>
        /// Scans only the top level of the directory for files whose extension is a supported
        /// asset-bundle format, then loads each bundle and starts a scene-load coroutine per scene
        /// it contains.
        /// </summary>
        private IEnumerator LoadAssetBundleAsync(string path)
        {
            List<string> assetBundles = new List<string>();

            foreach (string file in IO.Directory.GetFiles(path))
            {
                IO.FileInfo info = new IO.FileInfo(file);
                // A file matching several formats is added once per matching format.
                foreach(string format in Util.ExtensionUtil.SupportedAssetBundlesFormats)
                {
                    if (info.Is(format))
                        assetBundles.Add(file);
                }
            }

            if (assetBundles.Count > 0)
            {
                bool sceneStarted = false;
                foreach (string scene in assetBundles)
                {
                    // One import item per bundle file, shared by every scene inside that bundle.
                    Script._3DModelDisplay.VsImportItem.VsImportItem item = new Script._3DModelDisplay.VsImportItem.VsImportItem(scene, Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.LevelDesignAssetBundle);

                    AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(scene);
                    // Resumes once the bundle file has finished loading.
                    yield return bundleLoadRequest;

                    AssetBundle myLoadedAssetBundle = bundleLoadRequest.assetBundle;
                    // A bundle that fails to load stops processing of the remaining files; the
                    // flag handling below still runs.
                    if (myLoadedAssetBundle == null)
                    {
                        break;
                    }

                    // Each scene loads in its own coroutine; OnSceneLoaded sets the bundle flag
                    // and reports the item.
                    foreach (string scenePath in myLoadedAssetBundle.GetAllScenePaths())
                    {
                        sceneStarted = true;
                        GlobalManager.Instance.StartCoroutine(LoadYourAsyncScene(scenePath, item));
                    }
                }
                // No scene started: the bundle side is marked ready, and if the import already
                // ended an empty batch triggers display of pending items; otherwise the import's
                // own completion displays them.
                if (!sceneStarted)
                {
                    m_assetBundlesReady = true;
                    if (m_otherModelsReady)
                        OnItemsImportComplete(new List<Script._3DModelDisplay.VsImportItem.VsImportItem>());
                }
            }
            else
            {
                // No bundle files: only the flag is set, and the import completion performs the
                // display.
                m_assetBundlesReady = true;
            }
        }

        /// <summary>
        /// Loads the scene additively, polling isDone once per frame before handing the scene to
        /// OnSceneLoaded.
        /// </summary>
        private IEnumerator LoadYourAsyncScene(string scenePath, Script._3DModelDisplay.VsImportItem.VsImportItem item)
        {
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(scenePath, LoadSceneMode.Additive);

            // LoadSceneAsync returns null when the scene cannot be loaded; that case is only
            // logged.
            if (asyncLoad != null)
            {
                // Wait until the asynchronous scene fully loads
                while (!asyncLoad.isDone)
                {
                    yield return null;
                }

                OnSceneLoaded(SceneManager.GetSceneByPath(scenePath), item);
            }
            else
            {
                Debug.Log("[ASSET BUNDLE] Failed to load scene " + scenePath + " in AssetBundle!");
            }
        }

        /// <summary>
        /// Requires a BoxCollider on the scene's first root object to accept the scene as a
        /// level-design area.
        /// </summary>
        private void OnSceneLoaded(Scene scene, Script._3DModelDisplay.VsImportItem.VsImportItem item)
        {
            // Only the first root object is inspected and used as the item's root.
            GameObject root = scene.GetRootGameObjects()[0];
            if (root.GetComponent<BoxCollider>())
            {
                root.AddComponent<LocationArea>().Id = PlayerLocationArea.LevelDesign;
            }
            else
            {
                Debug.LogWarning($"[ASSET BUNDLE] Failed to find a bounding box in root gameObject of the loaded scene. Scene is unloaded.");
                // Without a BoxCollider the scene is unloaded, the bundle side is marked ready and
                // an empty batch is reported so pending items can still be shown.
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);
                m_assetBundlesReady = true;
                OnItemsImportComplete(new List<Script._3DModelDisplay.VsImportItem.VsImportItem>());
                return;
            }
            
            // Materials are swapped in a separate coroutine; the item is reported without waiting
            // for it.
            m_globalManager.StartCoroutine(PrepareMaterials(root));

            item.SetRootForAssetBundle(root);
            m_assetBundlesReady = true;

            OnItemsImportComplete(new List<Script._3DModelDisplay.VsImportItem.VsImportItem>() { item });
        }
        
        /// <summary>
        /// Moves every renderer under root onto the shared level-design material while keeping each
        /// one's colour, spreading the work over frames with a 5 ms budget per frame.
        /// </summary>
        IEnumerator PrepareMaterials(GameObject root)
        {
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
            WaitForEndOfFrame wait = new WaitForEndOfFrame();

            long now = DateTime.Now.Ticks;
            // 5 ms is 50,000 ticks of 100 ns.
            long timeSpanAllowedInOneFrame = new TimeSpan(0, 0, 0, 0, 5).Ticks;
            long timeForBreak = now + timeSpanAllowedInOneFrame;

            foreach (Renderer r in renderers)
            {
                // Reading r.material gives a per-renderer material instance; its colour is read
                // before the shared material replaces it.
                Color color = r.material.color;
                r.sharedMaterial = LevelDesignMaterial;
                MaterialPropertyBlock prop_block = new MaterialPropertyBlock();
                // The colour goes into a property block, so all renderers share one material yet
                // keep their own colours.
                prop_block.SetColor(Shader.PropertyToID("_Color"), color);
                r.SetPropertyBlock(prop_block);


                // Checked after each renderer: at about 1 ms per renderer the budget is exceeded
                // after the sixth, and the coroutine waits for the end of the frame.
                if(DateTime.Now.Ticks > timeForBreak)
                {
                    yield return wait;
                    // The budget restarts from the moment the coroutine resumes.
                    timeForBreak = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
                }
            }

            Debug.Log("[LevelDesign.AssetBundle] Scene prepared : Materials are ready.");
        }
    }
}
