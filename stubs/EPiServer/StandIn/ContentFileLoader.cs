// Part of the CMS stand-in (EPiServer.* is not served here): reads the content file into the content store.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.Web;

namespace EPiServer.StandIn;

/// <summary>
/// The content file is JSON:
/// <code>
/// { "languages": [ { "id": "en", "name": "English" } ],
///   "rootPage": 1, "globalAssetsRoot": 3,
///   "sites": [ { "id": "guid", "name": "Example", "url": "http://127.0.0.1:5080/", "startPage": 2,
///                "siteAssetsRoot": 4, "hosts": [ { "name": "127.0.0.1:5080", "type": "Primary", "language": "en" } ] } ],
///   "content": [ { "id": 2, "guid": "…", "type": "StartPage", "parent": 1, "name": "Home",
///                  "language": "en", "status": "Published", "properties": { "Heading": "…" } } ] }
/// </code>
/// "type" is a content type name (the site's class name, or SysRoot, SysContentFolder,
/// SysContentAssetFolder, SysMedia, SysImage). The first entry of an id is its master language;
/// further entries with the same id are other languages or later versions. Media carry
/// "binary" (base64) and "mimeType"; asset folders "contentOwner" (the owner's guid). Property
/// values: text for strings and HTML, an id for content links, an array of
/// { "contentLink": id } or { "inlineBlock": { "type": …, "properties": { … } } } for content
/// areas, an object of properties for a block property, any JSON for other types.
/// </summary>
public class ContentFileLoader(ContentStore store, ContentTypeRegistry contentTypes)
{
    /// <summary>
    /// Content is read from the JSON file into the in-memory store, whereas the CMS loads content
    /// from its database.
    /// </summary>
    public void Load(string path)
    {
        using var document = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        var root = document.RootElement;

        foreach (var language in Array(root, "languages"))
        {
            var id = Text(language, "id")!;
            store.Languages.Add(new LanguageBranch(id)
            {
                ID = store.Languages.Count + 1,
                Name = Text(language, "name") ?? CultureInfo.GetCultureInfo(id).NativeName,
                Enabled = !language.TryGetProperty("enabled", out var enabled) || enabled.GetBoolean(),
                SortIndex = store.Languages.Count,
                EditRoles = Array(language, "editRoles").Select(r => r.GetString()!).ToList(),
            });
        }
        var defaultLanguage = store.Languages.FirstOrDefault()?.LanguageID ?? "en";

        // The root page comes from the file and is set on ContentReference directly, whereas the
        // CMS takes it from its system definition.
        ContentReference.RootPage = Reference(root, "rootPage");
        store.SystemDefinition.RootPage = ContentReference.RootPage;
        store.SystemDefinition.GlobalAssetsRoot = Reference(root, "globalAssetsRoot");

        foreach (var item in Array(root, "content"))
        {
            var typeName = Text(item, "type") ?? throw new FormatException("A content entry has no \"type\".");
            var contentType = contentTypes.Load(typeName) ?? throw new FormatException($"Unknown content type \"{typeName}\".");
            var content = (ContentData)Activator.CreateInstance(SharedBlockContent.ContentClassOf(contentType.ModelType))!;
            var language = Text(item, "language") ?? defaultLanguage;
            if (content is IContent named) named.Name = Text(item, "name") ?? string.Empty;
            if (content is ContentAssetFolder folder && Guid.TryParse(Text(item, "contentOwner"), out var owner)) folder.ContentOwnerID = owner;
            if (content is MediaData media)
            {
                // The binary stays in memory under an id built from the content id, whereas the
                // CMS stores media through a blob provider, which writes files to disk by default.
                media.BinaryData = new Blob(new Uri($"epi.fx.blob://default/{item.GetProperty("id").GetInt32()}"), Convert.FromBase64String(Text(item, "binary") ?? string.Empty));
                media.MimeType = Text(item, "mimeType") ?? media.MimeType;
            }
            SetProperties(content, item);
            store.Load(
                content,
                contentType,
                item.GetProperty("id").GetInt32(),
                item.TryGetProperty("parent", out var parent) ? parent.GetInt32() : 0,
                Guid.TryParse(Text(item, "guid"), out var guid) ? guid : Guid.Empty,
                language,
                Enum.TryParse<VersionStatus>(Text(item, "status"), true, out var status) ? status : VersionStatus.Published,
                DateTime.TryParse(Text(item, "saved"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var saved) ? saved : DateTime.UtcNow);
        }

        foreach (var site in Array(root, "sites"))
        {
            var url = new Uri(Text(site, "url") ?? "http://127.0.0.1:5080/");
            var definition = new SiteDefinition
            {
                Id = Guid.TryParse(Text(site, "id"), out var id) ? id : Guid.NewGuid(),
                Name = Text(site, "name") ?? url.Authority,
                SiteUrl = url,
                StartPage = Reference(site, "startPage"),
                SiteAssetsRoot = Reference(site, "siteAssetsRoot"),
            };
            foreach (var host in Array(site, "hosts"))
            {
                var name = Text(host, "name") ?? url.Authority;
                definition.Hosts.Add(new HostDefinition
                {
                    Name = name,
                    Type = Enum.TryParse<HostDefinitionType>(Text(host, "type"), true, out var type) ? type : HostDefinitionType.Undefined,
                    Language = Text(host, "language") is { } culture ? CultureInfo.GetCultureInfo(culture) : null,
                    Url = new Uri($"{url.Scheme}://{name}/"),
                });
            }
            store.Sites.Add(definition);
        }
        // The start page is set once, to the first site's, whereas on the CMS
        // ContentReference.StartPage follows the site of the current request.
        if (store.Sites.FirstOrDefault() is { } first) ContentReference.StartPage = first.StartPage;
    }

    private void SetProperties(ContentData content, JsonElement item)
    {
        if (!item.TryGetProperty("properties", out var properties)) return;
        foreach (var value in properties.EnumerateObject())
        {
            var property = content.GetType().GetProperty(value.Name, BindingFlags.Public | BindingFlags.Instance)
                ?? throw new FormatException($"{content.GetType().Name} has no property \"{value.Name}\".");
            property.SetValue(content, Value(value.Value, property.PropertyType));
        }
    }

    private object? Value(JsonElement value, Type type)
    {
        if (value.ValueKind == JsonValueKind.Null) return null;
        if (type == typeof(string)) return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        if (type == typeof(XhtmlString)) return new XhtmlString(value.GetString()!);
        if (type == typeof(Url)) return new Url(value.GetString()!);
        if (type == typeof(ContentReference)) return value.ValueKind == JsonValueKind.Number ? new ContentReference(value.GetInt32()) : new ContentReference(value.GetString()!);
        if (type == typeof(ContentArea))
        {
            var area = new ContentArea();
            foreach (var entry in value.EnumerateArray())
            {
                area.Items.Add(entry.TryGetProperty("inlineBlock", out var inline)
                    ? new ContentAreaItem { InlineBlock = Block(inline) }
                    : new ContentAreaItem { ContentLink = (ContentReference)Value(entry.GetProperty("contentLink"), typeof(ContentReference))! });
            }
            return area;
        }
        if (typeof(BlockData).IsAssignableFrom(type))
        {
            var block = (BlockData)Activator.CreateInstance(type)!;
            SetProperties(block, value.TryGetProperty("properties", out _) ? value : JsonDocument.Parse($"{{\"properties\":{value.GetRawText()}}}").RootElement);
            return block;
        }
        return value.Deserialize(type, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }

    private BlockData Block(JsonElement inline)
    {
        var contentType = contentTypes.Load(Text(inline, "type") ?? string.Empty) ?? throw new FormatException($"Unknown block type \"{Text(inline, "type")}\".");
        return (BlockData)Value(inline, contentType.ModelType)!;
    }

    private static IEnumerable<JsonElement> Array(JsonElement element, string name)
        => element.TryGetProperty(name, out var array) && array.ValueKind == JsonValueKind.Array ? array.EnumerateArray() : [];

    private static string? Text(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null ? value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText() : null;

    private static ContentReference Reference(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number ? new ContentReference(value.GetInt32()) : ContentReference.EmptyReference;
}
