// Stand-in for UnityEngine.Gradient (the Unity engine is not here): a colour gradient of colour and
// alpha keys, evaluated by linear blending between keys.
namespace UnityEngine
{
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// Keys are always blended here, while Unity's Gradient also has a Fixed mode that steps
        /// from one key's value to the next without blending.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Blend(colorKeys.Length, i => colorKeys[i].time, i => colorKeys[i].color, time, Color.white);
            float a = Blend(alphaKeys.Length, i => alphaKeys[i].time, i => new Color(alphaKeys[i].alpha, 0, 0, 0), time, Color.white).r;
            return new Color(c.r, c.g, c.b, a);
        }

        private static Color Blend(int count, System.Func<int, float> timeOf, System.Func<int, Color> valueOf, float time, Color none)
        {
            if (count == 0) return none;
            if (time <= timeOf(0)) return valueOf(0);
            for (int i = 1; i < count; i++)
                if (time <= timeOf(i))
                {
                    float span = timeOf(i) - timeOf(i - 1);
                    return Color.Lerp(valueOf(i - 1), valueOf(i), span <= 0f ? 1f : (time - timeOf(i - 1)) / span);
                }
            return valueOf(count - 1);
        }
    }
}
