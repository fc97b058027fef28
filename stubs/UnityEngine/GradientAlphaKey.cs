// Stand-in for UnityEngine.GradientAlphaKey (the Unity engine is not here): an alpha at a time of a gradient.
namespace UnityEngine
{
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }
}
