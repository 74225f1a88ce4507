// Part of the CMS stand-in (EPiServer.* is not served here): content types taken from the site's classes.
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using EPiServer.Core;
using EPiServer.Core.Internal;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Framework.TypeScanner;

namespace EPiServer.StandIn;

/// <summary>
/// One content type per content class: the CMS's own (root page, folders, plain media) and every
/// non-abstract class of the site's assemblies deriving from <see cref="ContentData"/>. Ids follow
/// the order of the full names; each property the site declares is a property definition.
/// </summary>
public class ContentTypeRegistry : IContentTypeRepository, IPropertyDefinitionRepository
{
    private readonly List<ContentType> _types = [];
    private readonly Dictionary<int, PropertyDefinition> _definitions = [];

    public ContentTypeRegistry(ITypeScannerLookup typeScanner)
    {
        var builtIn = new (Type Type, string Name)[]
        {
            (typeof(PageData), "SysRoot"),
            (typeof(ContentFolder), "SysContentFolder"),
            (typeof(ContentAssetFolder), "SysContentAssetFolder"),
            (typeof(MediaData), "SysMedia"),
            (typeof(ImageData), "SysImage"),
        };
        var siteTypes = typeScanner.AllTypes
            .Where(t => t.IsClass && !t.IsAbstract && typeof(ContentData).IsAssignableFrom(t) && t.Assembly != typeof(ContentData).Assembly && !t.Assembly.IsDynamic)
            .OrderBy(t => t.FullName, StringComparer.Ordinal);
        foreach (var (type, name) in builtIn.Concat(siteTypes.Select(t => (t, t.Name))))
        {
            Add(type, name);
        }
    }

    private void Add(Type modelType, string name)
    {
        var attribute = modelType.GetCustomAttribute<ContentTypeAttribute>();
        ContentType contentType = typeof(BlockData).IsAssignableFrom(modelType) ? new BlockType()
            : typeof(PageData).IsAssignableFrom(modelType) ? new PageType()
            : new ContentType
            {
                Base = typeof(ImageData).IsAssignableFrom(modelType) ? ContentTypeBase.Image
                    : typeof(MediaData).IsAssignableFrom(modelType) ? ContentTypeBase.Media
                    : typeof(ContentFolder).IsAssignableFrom(modelType) ? ContentTypeBase.Folder
                    : ContentTypeBase.Undefined,
            };
        // Ids are positions in registration order, the five built-in types first and then the site
        // classes sorted by full name, where the CMS keeps them in its database. Adding a site
        // class therefore shifts the ids of every class sorted after it, and property definition
        // ids shift with them.
        contentType.ID = _types.Count + 1;
        contentType.Name = name;
        contentType.ModelType = modelType;
        contentType.GUID = Guid.TryParse(attribute?.GUID, out var guid) ? guid : NameGuid(modelType.FullName!);
        contentType.DisplayName = attribute?.DisplayName ?? name;
        contentType.Description = attribute?.Description;
        foreach (var property in PropertyDataCollection.SiteProperties(modelType))
        {
            var definition = new PropertyDefinition
            {
                ID = _definitions.Count + 1,
                Name = property.Name,
                EditCaption = property.GetCustomAttribute<DisplayAttribute>()?.GetName(),
                ContentTypeID = contentType.ID,
                LanguageSpecific = property.GetCustomAttribute<CultureSpecificAttribute>() != null,
                Type = new PropertyDefinitionType
                {
                    Name = TypeName(property.PropertyType),
                    DataType = ReflectedPropertyData.TypeOf(property.PropertyType, property),
                },
            };
            definition.Type.ID = definition.ID;
            _definitions[definition.ID] = definition;
            contentType.PropertyDefinitions.Add(definition);
        }
        _types.Add(contentType);
    }

    private static string TypeName(Type type)
        => type == typeof(string) ? "String"
        : typeof(BlockData).IsAssignableFrom(type) ? "Block"
        : Nullable.GetUnderlyingType(type)?.Name ?? type.Name;

    private static Guid NameGuid(string name) => new(MD5.HashData(Encoding.UTF8.GetBytes(name)));

    public ContentType? Load(int id) => _types.FirstOrDefault(t => t.ID == id);

    public ContentType? Load(Guid guid) => _types.FirstOrDefault(t => t.GUID == guid);

    public ContentType? Load(Type modelType)
    {
        for (var type = modelType; type != null; type = type.BaseType)
        {
            var match = _types.FirstOrDefault(t => t.ModelType == type);
            if (match != null) return match;
        }
        return null;
    }

    public ContentType? Load(string name)
        => _types.FirstOrDefault(t => t.Name == name) ?? _types.FirstOrDefault(t => t.ModelType.FullName == name);

    public IEnumerable<ContentType> List() => _types.ToList();

    PropertyDefinition? IPropertyDefinitionRepository.Load(int id) => _definitions.GetValueOrDefault(id);
}
