/*
 * Reads the DescriptionAttribute text from a named public property of a type, returning null when
 * the property or the attribute is absent.
 */
namespace Dorvatix.CMS.AiAssistant.Helpers
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    public static class AttributeHelpers
    {
        public static string? GetDescription(Type type, string propertyName)
        {
            // The name lookup is case-sensitive and sees public properties only.
            PropertyInfo? propInfo = type.GetProperty(propertyName);
            if (propInfo is null)
            {
                return null;
            }

            var descriptionAttr = Attribute.GetCustomAttribute(propInfo, typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (descriptionAttr is null)
            {
                return null;
            }

            return descriptionAttr.Description;
        }
    }
}
