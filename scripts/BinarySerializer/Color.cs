using System;

namespace BinarySerializer
{
    /// <summary>
    /// An engine free colour: four float channels, nominally 0 to 1, so the serializing code does
    /// not depend on the engine's colour type.
    /// </summary>
    [Serializable]
    public struct Color
    {
        #region vars
        public float r;
        public float g;
        public float b;
        public float a;
        #endregion vars

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString()
        {
            return $"RGBA({r}, {g}, {b}, {a})";
        }
    }
}
