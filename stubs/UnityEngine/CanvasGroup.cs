// Stand-in for UnityEngine.CanvasGroup (the Unity engine is not here): the alpha and input settings
// of a UI subtree, kept as set.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
