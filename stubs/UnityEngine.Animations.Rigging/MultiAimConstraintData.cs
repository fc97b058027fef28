// Stand-in for UnityEngine.Animations.Rigging.MultiAimConstraintData (the Unity engine is not here): the settings of an aim constraint.
namespace UnityEngine.Animations.Rigging
{
    public struct MultiAimConstraintData
    {
        public enum Axis { X, X_NEG, Y, Y_NEG, Z, Z_NEG }
        public enum WorldUpType { None, SceneUp, ObjectUp, ObjectRotationUp, Vector }

        public Transform constrainedObject { get; set; }
        public WeightedTransformArray sourceObjects { get; set; }
        public Axis aimAxis { get; set; }
        public Axis upAxis { get; set; }
        public WorldUpType worldUpType { get; set; }
        public Vector2 limits { get; set; }
    }
}
