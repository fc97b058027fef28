// Stand-in for UnityEngine.DisallowMultipleComponent (the Unity engine is not here): an annotation, kept only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }
}
