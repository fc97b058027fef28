// Stand-in for UnityEngine.Animations.Rigging.RigLayer (the Unity engine is not here): one rig of a rig builder.
namespace UnityEngine.Animations.Rigging
{
    public class RigLayer
    {
        public RigLayer(Rig rig, bool active = true) { this.rig = rig; this.active = active; }

        public Rig rig { get; }
        public bool active { get; set; }
    }
}
