// Stand-in for UnityEngine.GradientColorKey (the Unity engine is not here): a colour at a time of a gradient.
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
}
