using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Script.Network.Photon
{
    /// <summary>
    /// Helpers of the room: the users' random colours, kept apart from the colours already taken,
    /// and the colour's form on the network (red, green and blue as three floats).
    /// </summary>
    public static class NetworkUtils
    {
        /// <summary> Colours nearer than this (in RGB) to a taken one are refused at the first tries. </summary>
        private const float MIN_COLOR_DISTANCE = 0.5f;

        /// <summary> Each softening step lowers the distance asked for by this much. </summary>
        private const float SOFTENING_STEP = 0.1f;

        private const int COLOR_RGB_SIZE = 3 * sizeof(float);

        public static Color GetRandomColorAsVector()
        {
            return new Color(Random.value, Random.value, Random.value, 1f);
        }

        /// <summary>
        /// True when the colour is too near one of the array; the higher complexitySoftening, the
        /// nearer a colour may be, so the search ends even in a full room.
        /// </summary>
        public static bool IsAlreadyUsedInArray(Color color, Color[] colors, int complexitySoftening)
        {
            float minDistance = Mathf.Max(0f, MIN_COLOR_DISTANCE - SOFTENING_STEP * complexitySoftening);
            foreach (Color used in colors)
            {
                var difference = new Vector3(color.r - used.r, color.g - used.g, color.b - used.b);
                if (difference.magnitude < minDistance || difference == Vector3.zero)
                    return true;
            }
            return false;
        }

        public static byte[] SerializeColorRGB(object colorObject)
        {
            var color = (Color)colorObject;
            var data = new byte[COLOR_RGB_SIZE];
            BitConverter.GetBytes(color.r).CopyTo(data, 0);
            BitConverter.GetBytes(color.g).CopyTo(data, sizeof(float));
            BitConverter.GetBytes(color.b).CopyTo(data, 2 * sizeof(float));
            return data;
        }

        public static object DeserializeColorRGB(byte[] data)
        {
            return new Color(BitConverter.ToSingle(data, 0), BitConverter.ToSingle(data, sizeof(float)),
                BitConverter.ToSingle(data, 2 * sizeof(float)), 1f);
        }
    }
}
