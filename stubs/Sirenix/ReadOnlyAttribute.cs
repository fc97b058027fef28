// Stand-in for Sirenix.OdinInspector.ReadOnlyAttribute (Odin Inspector, an editor add-on): marks a field read-only in the inspector; no effect at run time.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class ReadOnlyAttribute : Attribute { }
}
