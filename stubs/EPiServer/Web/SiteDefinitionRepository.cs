// Part of the CMS stand-in (EPiServer.*): the sites, read from the "sites" section of the content file.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using EPiServer.Core;

namespace EPiServer.Web;

/// <summary>
/// Sites as the content file lists them:
/// <c>"sites": [{ "id", "name", "siteUrl", "startPage", "siteAssetsRoot", "hosts": [{ "name", "type", "language" }] }]</c>.
/// A host name "*" is the wildcard host; hosts are written "host:port".
/// </summary>
public class SiteDefinitionRepository : ISiteDefinitionRepository
{
    private readonly IReadOnlyList<SiteDefinition> _sites;

    public SiteDefinitionRepository(IEnumerable<SiteDefinition> sites)
    {
        _sites = sites.ToList();
    }

    public IEnumerable<SiteDefinition> List() => _sites;

    /// <summary>Reads the "sites" array of a content file; no file or no section gives no sites.</summary>
    public static IReadOnlyList<SiteDefinition> ReadContentFile(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return [];
        }

        using var document = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        if (!document.RootElement.TryGetProperty("sites", out var sites))
        {
            return [];
        }

        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
        return sites.Deserialize<List<SiteEntry>>(options)!.Select(ToSiteDefinition).ToList();
    }

    private static SiteDefinition ToSiteDefinition(SiteEntry entry)
    {
        var siteUrl = new Uri(entry.SiteUrl ?? "http://localhost/");
        return new SiteDefinition
        {
            Id = entry.Id,
            Name = entry.Name ?? siteUrl.Authority,
            SiteUrl = siteUrl,
            StartPage = new ContentReference(entry.StartPage),
            SiteAssetsRoot = entry.SiteAssetsRoot > 0 ? new ContentReference(entry.SiteAssetsRoot) : ContentReference.EmptyReference,
            Hosts = (entry.Hosts ?? []).Select(h => new HostDefinition
            {
                Name = h.Name,
                Type = h.Type,
                Language = string.IsNullOrEmpty(h.Language) ? null : CultureInfo.GetCultureInfo(h.Language),
                Url = h.Name == "*" ? null : new Uri($"{siteUrl.Scheme}://{h.Name}/"),
            }).ToList(),
        };
    }

    private sealed class SiteEntry
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? SiteUrl { get; set; }
        public int StartPage { get; set; }
        public int SiteAssetsRoot { get; set; }
        public List<HostEntry>? Hosts { get; set; }
    }

    private sealed class HostEntry
    {
        public string Name { get; set; } = "*";
        public HostDefinitionType Type { get; set; }
        public string? Language { get; set; }
    }
}
