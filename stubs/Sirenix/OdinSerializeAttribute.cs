// Stand-in for Sirenix.Serialization.OdinSerializeAttribute (Odin Serializer): marks a member for Odin's serializer; no effect at run time here.
using System;

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class OdinSerializeAttribute : Attribute { }
}
