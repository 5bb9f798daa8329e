/*
 * Returns a type's public properties but skips any marked with SkipPropertyAttribute, for
 * reflection that must ignore them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FacilityManager.Utils
{
    public static class TypeExtensions
    {
        public static IEnumerable<PropertyInfo> GetFilteredProperties(this Type type)
        {
            return type.GetProperties().Where(pi => !Attribute.IsDefined(pi, typeof(SkipPropertyAttribute)));
        }
    }
}
