// Stand-in for UnityEngine.SceneManagement.SceneManager (the Unity engine is not here). Scene files
// are not here either: the host creates the main scene and makes it active, and its load
// (EngineLoop.LoadScene) raises sceneLoaded; loading any other scene fails as it does for a scene
// missing from the build (an error, and no operation). Unloading a known scene marks it unloaded and
// raises sceneUnloaded.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool Loaded;
        }

        private static readonly List<SceneData> s_scenes = new List<SceneData>();
        private static int s_active = -1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static void Loaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);

        internal static SceneData Get(int handle) => handle > 0 && handle <= s_scenes.Count ? s_scenes[handle - 1] : null;

        private static Scene Find(System.Func<SceneData, bool> match)
        {
            int index = s_scenes.FindIndex(s => s.Loaded && match(s));
            return new Scene { handle = index + 1 };
        }

        public static Scene CreateScene(string sceneName)
        {
            s_scenes.Add(new SceneData { Name = sceneName, Path = sceneName, BuildIndex = s_scenes.Count, Loaded = true });
            return new Scene { handle = s_scenes.Count };
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded) return false;
            s_active = scene.handle;
            return true;
        }

        public static Scene GetActiveScene() => new Scene { handle = s_active };

        public static Scene GetSceneByPath(string scenePath) => Find(s => s.Path == scenePath);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) =>
            NotInBuild("build index " + sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            NotInBuild("'" + sceneName + "'");

        private static AsyncOperation NotInBuild(string scene)
        {
            Debug.LogError("Scene " + scene + " couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return null;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(Find(s => s.Name == sceneName || s.Path == sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded) return null;
            Get(scene.handle).Loaded = false;
            sceneUnloaded?.Invoke(scene);
            return new AsyncOperation();
        }
    }
}
