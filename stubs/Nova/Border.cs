// Stand-in for Nova.Border (Nova UI library, not here): the border of a 2D block, kept as values.
using UnityEngine;

namespace Nova
{
    public struct Border
    {
        public bool Enabled;
        public Color Color;
    }
}
