using System;

namespace C2Common.Patterns
{
    /// <summary>Marks a public property that takes part in the name-based lookup of CDynamicPropertiesImpl.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DynamicPropertyAttribute : Attribute
    {
    }
}
