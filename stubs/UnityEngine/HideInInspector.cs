// Stand-in for UnityEngine.HideInInspector (the Unity engine is not here): an annotation, kept only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class HideInInspector : Attribute { }
}
