// Stand-in for UnityEngine.SceneManagement.SceneUtility (the Unity engine is not here): the build's
// scenes are those the SceneManager stand-in knows.
namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        public static int GetBuildIndexByScenePath(string scenePath)
        {
            for (int handle = 1; SceneManager.Get(handle) != null; handle++)
            {
                var scene = SceneManager.Get(handle);
                if (scene.Path == scenePath || scene.Name == scenePath) return scene.BuildIndex;
            }
            return -1;
        }
    }
}
