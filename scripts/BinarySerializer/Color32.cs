using System;

namespace BinarySerializer
{
    /// <summary>
    /// A colour with one byte per channel, as packed into ARGB ints by RvColorHelper.
    /// </summary>
    [Serializable]
    public struct Color32
    {
        #region vars
        public byte r;
        public byte g;
        public byte b;
        public byte a;
        #endregion vars

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        #region Conversions
        /// <summary>
        /// Each channel becomes round(clamp01(f) * 255), so values outside 0..1 saturate.
        /// </summary>
        public static explicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        /// <summary>
        /// Each channel becomes byte / 255, so 255 gives exactly 1.
        /// </summary>
        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        private static byte ToByte(float f)
        {
            return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
        }
        #endregion

        public override string ToString()
        {
            return $"RGBA({r}, {g}, {b}, {a})";
        }
    }
}
