// Stand-in for UnityEngine.LightType (the Unity engine is not here): the kinds of light.
namespace UnityEngine
{
    public enum LightType
    {
        Spot,
        Directional,
        Point
    }
}
