// Stand-in for UnityEngine.HumanBodyBones (the Unity engine is not here): the bones of a humanoid.
namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips,
        LeftToes = 19,
        RightToes = 20,
        Head = 10,
        LeftEye = 21,
        RightEye = 22,
        LeftIndexProximal = 27,
        LeftLittleProximal = 36,
        RightIndexProximal = 42,
        RightLittleProximal = 51
    }
}
