// Stand-in for UnityEngine.CreateAssetMenuAttribute (the Unity engine is not here): an editor annotation, kept only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
}
