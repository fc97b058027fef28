// Stand-in for UnityEngine.Random (the Unity engine is not here): shared pseudo-random source, re-seeded by InitState.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Draws from System.Random, so a seed passed to InitState gives a different sequence from
        /// Unity's, whose generator is Xorshift128. Results agree with Unity's in range and spread
        /// but not value for value.
        /// </summary>
        static System.Random s_rng = new System.Random();
        static readonly object s_lock = new object();

        public static void InitState(int seed)
        {
            lock (s_lock) s_rng = new System.Random(seed);
        }

        // [0, 1], both ends included.
        public static float value
        {
            get { lock (s_lock) return (float)(s_rng.Next() / (double)(int.MaxValue - 1)); }
        }

        // Inclusive of both ends.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max is exclusive; equal bounds give min; reversed bounds give a value in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            lock (s_lock)
            {
                return minInclusive < maxExclusive
                    ? s_rng.Next(minInclusive, maxExclusive)
                    : maxExclusive + 1 + s_rng.Next(0, minInclusive - maxExclusive);
            }
        }

        static double Unit() { lock (s_lock) return s_rng.NextDouble(); }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = Unit() * 2.0 - 1.0, phi = Unit() * 2.0 * Math.PI, r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
            }
        }

        // Uniform in the ball: radius is the cube root of a uniform value.
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(Unit(), 1.0 / 3.0);

        public static Vector2 insideUnitCircle
        {
            get
            {
                double phi = Unit() * 2.0 * Math.PI, r = Math.Sqrt(Unit());
                return new Vector2((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)));
            }
        }

        // Uniform over rotations (Shoemake).
        public static Quaternion rotation
        {
            get
            {
                double u1 = Unit(), u2 = Unit() * 2.0 * Math.PI, u3 = Unit() * 2.0 * Math.PI;
                double s1 = Math.Sqrt(1.0 - u1), s2 = Math.Sqrt(u1);
                return new Quaternion((float)(s1 * Math.Sin(u2)), (float)(s1 * Math.Cos(u2)), (float)(s2 * Math.Sin(u3)), (float)(s2 * Math.Cos(u3)));
            }
        }

        public static Quaternion rotationUniform => rotation;

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) =>
            ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax,
            float alphaMin, float alphaMax)
        {
            Color c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value),
                Mathf.Lerp(valueMin, valueMax, value), true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
