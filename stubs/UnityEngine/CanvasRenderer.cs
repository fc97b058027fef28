// Stand-in for UnityEngine.CanvasRenderer (the Unity engine is not here): what draws a UI graphic;
// here it keeps its alpha and draws nothing.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private float m_alpha = 1f;
        public float GetAlpha() => m_alpha;
        public void SetAlpha(float alpha) => m_alpha = alpha;
    }
}
