// Stand-in for Nova.Length3 (Nova UI library, not here): the X, Y and Z lengths of a block's size
// or position.
namespace Nova
{
    public struct Length3
    {
        public Length X;
        public Length Y;
        public Length Z;
    }
}
