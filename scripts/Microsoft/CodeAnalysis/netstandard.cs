/*
 * Supplies internal definitions of the attributes that C# nullable reference annotations are
 * stored in, for frameworks that lack them. CS0436 is suppressed around them so these local types
 * are used over any same-named imported types without a warning.
 */
using System;

namespace Microsoft.CodeAnalysis
{
#pragma warning disable CS0436
    internal sealed class EmbeddedAttribute : Attribute { }
#pragma warning restore CS0436
}

namespace System.Runtime.CompilerServices
{
#pragma warning disable CS0436
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One byte per type position. The single-byte constructor wraps its flag in a one-element
        /// array.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flag)
        {
            NullableFlags = new byte[] { flag };
        }

        public NullableAttribute(byte[] flags)
        {
            // Keeps the caller's array as given, without copying it.
            NullableFlags = flags;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Default nullability for members inside the annotated type or method.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }

#pragma warning restore CS0436
}
