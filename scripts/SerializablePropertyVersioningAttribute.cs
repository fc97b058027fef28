using System;
using Script.General;

/// <summary>
/// Define type of attribute.
/// Used when script is compiled to build a list of references to properties flagged by attribute. 
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public class SerializablePropertyVersioningAttribute : Attribute
{
    public Type OldType;
    public string OldName = "";
    public string Converter = "";
    public string Since = "0.0.0";
    /// <summary>
    /// With these defaults, the attribute applies from the first version up to the latest one.
    /// </summary>
    public string Until = FileVersionning.LatestVrLearningAsString;
}
