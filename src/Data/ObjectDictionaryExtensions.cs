/*
 * Turns an anonymous object of query values into the name-to-value dictionary the repositories
 * pass as SQL parameters: new { siteMappingId, startDate }.ToDictionary() gives the keys
 * "siteMappingId" and "startDate", each with its property's value.
 */
using System.Reflection;

namespace Dorvatix.CMS.AiAssistant.Data;

internal static class ObjectDictionaryExtensions
{
    public static Dictionary<string, object> ToDictionary(this object values) =>
        values.GetType()
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .ToDictionary(property => property.Name, property => property.GetValue(values));
}
