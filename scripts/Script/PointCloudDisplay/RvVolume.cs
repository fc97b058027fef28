// ReSharper disable CheckNamespace
// ReSharper disable IdentifierTypo
using System;
using UnityEngine;

namespace Script.PointCloudDisplay
{
    /// <summary>
    /// Base of the cube, cylinder and sphere volumes. Subclasses supply point containment, box
    /// classification, an enclosing RvBox and equality.
    /// </summary>
    public abstract class RvVolume : IRvRegion, IEquatable<IRvRegion>
    {
        public abstract bool Equals(IRvRegion other);
        public abstract IntersectState Contains(RvBox box);
        public abstract bool Contains(Vector3 p);
        public abstract RvBox GetBoundingBox();
    }
}
