// Part of the CMS stand-in (EPiServer.*): a web site served by the CMS (start page, hosts).
using System.Globalization;
using EPiServer.Core;

namespace EPiServer.Web;

public class SiteDefinition
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public Uri SiteUrl { get; set; }

    public ContentReference StartPage { get; set; } = ContentReference.EmptyReference;

    public ContentReference SiteAssetsRoot { get; set; } = ContentReference.EmptyReference;

    public IList<HostDefinition> Hosts { get; set; } = new List<HostDefinition>();

    /// <summary>
    /// The primary host for the culture: one bound to that language first, then one bound to no
    /// language; null when the site has no primary host.
    /// </summary>
    public HostDefinition? GetPrimaryHost(CultureInfo culture)
    {
        var primaries = Hosts.Where(h => h.Type == HostDefinitionType.Primary).ToList();
        return primaries.FirstOrDefault(h => h.Language != null && culture != null && h.Language.Name == culture.Name)
            ?? primaries.FirstOrDefault(h => h.Language == null);
    }
}
