// Stand-in for UnityEngine.SerializeField (the Unity engine is not here): marks a non-public field
// that the serializer (JsonUtility here) writes and reads like a public one.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
