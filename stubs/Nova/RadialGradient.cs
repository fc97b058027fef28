// Stand-in for Nova.RadialGradient (Nova UI library, not here): the gradient of a 2D block, kept as
// values.
using UnityEngine;

namespace Nova
{
    public struct RadialGradient
    {
        public bool Enabled;
        public Color Color;
    }
}
