using UnityEngine;

namespace Script.Util
{
    public class ColorUtil
    {
        /// <summary>
        /// Settable shared colours; the light variants use 90/255 for their weak channels, e.g.
        /// LightGreen is (90, 255, 90).
        /// </summary>
        public static Color LightGreen { get; set; } = new(90f / 255, 255f / 255, 90f / 255);
        public static Color LightYellow { get; set; } = new(255f / 255, 255f / 255, 90f / 255);
        public static Color LightRed { get; set; } = new(255f / 255, 90f / 255, 90f / 255);

        public static Color Orange { get; set; } = new(1f, 0.627451f, 0f);
    }
}
