// Stand-in for Unity.Mathematics.half (Unity's math library): a 16-bit float, as working math (System.Half holds the bits).
namespace Unity.Mathematics
{
    public struct half
    {
        public ushort value;

        public half(float v) { value = System.BitConverter.HalfToUInt16Bits((System.Half)v); }

        public static implicit operator float(half h) => (float)System.BitConverter.UInt16BitsToHalf(h.value);

        public override string ToString() => ((float)this).ToString();
    }
}
