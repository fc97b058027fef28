using System;

/// <summary>
/// Define type of attribute.
/// Used when script is compiled to build a list of references to properties flagged by attribute. 
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SerializableUpdateAttribute : Attribute
{
    /// <summary>
    /// A marker only; it carries no data.
    /// </summary>
    public SerializableUpdateAttribute()
    { }
}
