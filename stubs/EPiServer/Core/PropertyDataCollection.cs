// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using EPiServer.Core.Internal;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.ServiceLocation;

namespace EPiServer.Core;

/// <summary>The properties of a content object, by name.</summary>
public class PropertyDataCollection : IEnumerable<PropertyData>
{
    private readonly List<PropertyData> _items = [];

    public PropertyData? this[string name] => _items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

    public void Add(PropertyData property) => _items.Add(property);

    public IEnumerator<PropertyData> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>The public read/write properties a site declares on its content classes.</summary>
    public static IEnumerable<PropertyInfo> SiteProperties(Type type)
        => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                && p.DeclaringType!.Assembly != typeof(ContentData).Assembly && !p.DeclaringType.Assembly.IsDynamic);

    /// <summary>
    /// Unlike the CMS, which builds these from the content type's property definitions, this stub
    /// reflects the class's own settable properties (see SiteProperties) and takes only the
    /// definition ID from the repository, else 0.
    /// </summary>
    internal static PropertyDataCollection For(ContentData content)
    {
        var collection = new PropertyDataCollection();
        var definitions = ServiceLocator.TryGetCurrent()?.GetService(typeof(IContentTypeRepository)) is IContentTypeRepository types
            ? types.Load(content.GetOriginalType())?.PropertyDefinitions.ToList() : null;
        foreach (var property in SiteProperties(content.GetType()))
        {
            var definition = definitions?.FirstOrDefault(d => d.Name == property.Name);
            collection.Add(new ReflectedPropertyData(content, property)
            {
                Name = property.Name,
                DisplayName = property.GetCustomAttribute<DisplayAttribute>()?.GetName(),
                IsLanguageSpecific = property.GetCustomAttribute<CultureSpecificAttribute>() != null,
                PropertyDefinitionID = definition?.ID ?? 0,
            });
        }
        return collection;
    }
}
