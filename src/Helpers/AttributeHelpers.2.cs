namespace Dorvatix.CMS.AiAssistant.Helpers;

using System;
using System.ComponentModel;
using System.Reflection;

/// <summary>
/// Attribute helpers
/// </summary>
public static class AttributeHelpers
{
    /// <summary>
    /// Get description attribute
    /// </summary>
    /// <param name="type">The <see cref="Type"/></param>
    /// <param name="propertyName">The property name</param>
    /// <returns>The description</returns>
    public static string GetDescription(Type type, string propertyName)
    {
        // Only public instance properties are found; a missing property gives null so callers can
        // fall back.
        PropertyInfo propertyInfo = type.GetProperty(propertyName);
        if (propertyInfo is null)
        {
            return null;
        }

        // An absent DescriptionAttribute also gives null, letting callers use the Name value
        // instead.
        if (Attribute.GetCustomAttribute(propertyInfo, typeof(DescriptionAttribute)) is not DescriptionAttribute attribute)
        {
            return null;
        }

        return attribute.Description;
    }
}
