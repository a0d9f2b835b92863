/*
 * Reads a named property from a CIM instance's property collection and casts it to T. When the
 * property is absent or its value is null, it returns the default for T.
 */
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Generic;
using System;
using System.Linq;

namespace RstMailServiceUtils.Cim
{
    public static class CimExtensions
    {
        public static T GetPropertyValueAs<T>(this CimKeyedCollection<CimProperty> cimInstanceProperties, string name)
        {
            T defaultValue = default(T);

            if (typeof(T) == typeof(string))
            {
                // Strings fall back to string.Empty instead of null.
                defaultValue = (T) Convert.ChangeType(string.Empty, typeof(T));
            }

            if (!cimInstanceProperties.Any(p => p.Name == name))
            {
                return defaultValue;
            }

            var property = cimInstanceProperties[name].Value;
            if (property == null)
            {
                return defaultValue;
            }

            // A stored value of another type makes this cast throw InvalidCastException, because
            // no conversion is attempted.
            return (T)property;
        }
    }
}
