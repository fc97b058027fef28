// Stand-in for Unity.Mathematics.half3 (Unity's math library): three 16-bit floats, as working math.
namespace Unity.Mathematics
{
    public struct half3
    {
        public half x, y, z;

        public half3(half x, half y, half z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public half3(float3 v) : this(new half(v.x), new half(v.y), new half(v.z)) { }
    }
}
