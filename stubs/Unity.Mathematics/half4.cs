// Stand-in for Unity.Mathematics.half4 (Unity's math library): four 16-bit floats (a point with w), as working math.
namespace Unity.Mathematics
{
    public struct half4
    {
        public half x, y, z, w;

        public half4(half x, half y, half z, half w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public half3 xyz => new half3(x, y, z);
    }
}
