// Stand-in for UnityEngine.ExecuteAlways (the Unity engine is not here): an annotation, kept only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }
}
