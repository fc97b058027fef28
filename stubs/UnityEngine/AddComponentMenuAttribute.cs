// Stand-in for UnityEngine.AddComponentMenuAttribute (the Unity engine is not here): an editor annotation, kept only.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AddComponentMenuAttribute : Attribute
    {
        public readonly string menuName;
        public readonly int componentOrder;
        public AddComponentMenuAttribute(string menuName) { this.menuName = menuName; }
        public AddComponentMenuAttribute(string menuName, int order) { this.menuName = menuName; componentOrder = order; }
    }
}
