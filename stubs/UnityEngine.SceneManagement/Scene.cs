// Stand-in for UnityEngine.SceneManagement.Scene (the Unity engine is not here): a handle on a scene
// the SceneManager stand-in knows. The stand-in keeps all objects in one world, so the active scene's
// root objects are every root object, and any other scene has none.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int handle;

        public string name => SceneManager.Get(handle)?.Name;
        public string path => SceneManager.Get(handle)?.Path;
        public int buildIndex => SceneManager.Get(handle)?.BuildIndex ?? -1;
        public bool isLoaded => SceneManager.Get(handle)?.Loaded ?? false;
        public bool IsValid() => SceneManager.Get(handle) != null;

        public GameObject[] GetRootGameObjects() =>
            this == SceneManager.GetActiveScene()
                ? EngineLoop.GameObjects.Where(g => g && g.transform.parent == null).ToArray()
                : new GameObject[0];

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => handle;
    }
}
