// Stand-in for UnityEngine.ExecuteInEditMode (the Unity engine is not here): an annotation, kept only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
