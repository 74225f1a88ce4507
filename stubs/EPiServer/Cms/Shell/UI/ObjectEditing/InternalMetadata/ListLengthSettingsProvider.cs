// Part of the CMS stand-in (EPiServer.*): the longest list an editor may build in a property.
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata;

public class ListLengthSettingsProvider
{
    /// <summary>The [MaxLength] of the property, or null when it has none.</summary>
    public virtual int? GetMaxLength(Type containerType, string propertyName)
    {
        var property = containerType?.GetProperty(propertyName ?? string.Empty);
        return property?.GetCustomAttribute<MaxLengthAttribute>()?.Length;
    }
}
