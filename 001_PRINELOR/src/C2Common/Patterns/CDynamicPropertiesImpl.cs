using System;
using System.Linq;
using System.Reflection;

namespace C2Common.Patterns
{
    /// <summary>
    /// Name-based access to the public properties of an object that are marked DynamicPropertyAttribute.
    /// Names match as written; an unknown name or a value of the wrong type throws.
    /// </summary>
    public class CDynamicPropertiesImpl
    {
        public string[] PropertyNames(object obj)
        {
            // Properties are listed in no promised order.
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.IsDefined(typeof(DynamicPropertyAttribute), true))
                .Select(p => p.Name).ToArray();
        }

        public object GetPropertyValue(object obj, string strPropertyName)
        {
            return FindProperty(obj, strPropertyName).GetValue(obj, null);
        }

        public void SetPropertyValue(object obj, string strPropertyName, object value)
        {
            PropertyInfo property = FindProperty(obj, strPropertyName);
            // Assignability, not conversion: an int given for a long property throws; null skips
            // this check.
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
            {
                throw new ArgumentException(string.Format("Property {0} takes {1}, not {2}.", strPropertyName, property.PropertyType, value.GetType()));
            }
            property.SetValue(obj, value, null);
        }

        private static PropertyInfo FindProperty(object obj, string strPropertyName)
        {
            // Case-sensitive lookup; a property hidden with new in a derived class makes
            // GetProperty throw AmbiguousMatchException.
            PropertyInfo property = obj.GetType().GetProperty(strPropertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.IsDefined(typeof(DynamicPropertyAttribute), true))
            {
                throw new ArgumentException(string.Format("{0} has no dynamic property {1}.", obj.GetType().Name, strPropertyName));
            }
            return property;
        }
    }
}
