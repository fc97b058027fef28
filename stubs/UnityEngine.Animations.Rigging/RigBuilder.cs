// Stand-in for UnityEngine.Animations.Rigging.RigBuilder (the Unity engine is not here): keeps its rig
// layers; Build takes note of them, and no constraint is solved.
using System.Collections.Generic;

namespace UnityEngine.Animations.Rigging
{
    public class RigBuilder : MonoBehaviour
    {
        public List<RigLayer> layers { get; set; } = new List<RigLayer>();
        public bool isBuilt { get; private set; }

        public bool Build() { isBuilt = true; return true; }
    }
}
