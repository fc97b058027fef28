/*
 * Marks a property as fed by a named variable in a given configuration file type, with a priority.
 * AllowMultiple lets one property name several sources.
 */
using System;

namespace Script.General.Config
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ConfigReferenceAttribute : Attribute
    {

        public int Priority { get; set; }

        public Type TargetConfigOrigin { get; set; }

        public string Name { get; set; }
		
        public ConfigReferenceAttribute(Type targetConfigFile, string searchedVariable, int priority = 0)
        {
            TargetConfigOrigin = targetConfigFile;
            Name = searchedVariable;
            Priority = priority;
        }
    }
}
