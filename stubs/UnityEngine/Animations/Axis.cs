// Stand-in for UnityEngine.Animations.Axis (the Unity engine is not here): the axes a constraint acts on.
namespace UnityEngine.Animations
{
    public enum Axis
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }
}
