// Stand-in for UnityEngine.SceneManagement.LoadSceneMode (the Unity engine is not here).
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }
}
