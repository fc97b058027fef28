// Stand-in for UnityEngine.SerializeField (the Unity engine is not here): marks a non-public field
// that the serializer (JsonUtility here) writes and reads like a public one. Like the engine's, it may
// stand on any member (GlobalManager marks methods with it); only fields are serialized.
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute
    {
    }
}
