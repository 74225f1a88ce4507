/*
 * Returns the element type of a property declared exactly as IEnumerable<T>, ICollection<T> or
 * IList<T>. Concrete types such as List<T>, arrays and non-generic properties give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dorvatix.CMS.AiAssistant.Extensions;

internal static class PropertyInfoExtensions
{
    public static Type? GetFirstGenericArgumentTypeOfCollection(this PropertyInfo propertyInfo)
    {
        if (!propertyInfo.PropertyType.IsGenericType)
        {
            return null;
        }

        var genericTypeDefinition = propertyInfo.PropertyType.GetGenericTypeDefinition();

        if (genericTypeDefinition == typeof(IEnumerable<>) ||
            genericTypeDefinition == typeof(ICollection<>) ||
            genericTypeDefinition == typeof(IList<>))
        {
            return propertyInfo.PropertyType.GetGenericArguments().First();
        }

        return null;
    }
}
