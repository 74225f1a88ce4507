// Part of the CMS stand-in (EPiServer.*): a site as an application (hosts, start page, assets folder).
#nullable disable
using System.Globalization;
using EPiServer.Core;
using EPiServer.Web;

namespace EPiServer.Applications;

public class Website : Application, IRoutableApplication, IResourceableApplication
{
    public Website(SiteDefinition site)
        : base(site.Name)
    {
        Site = site;
    }

    public SiteDefinition Site { get; }

    public ContentReference EntryPoint => Site.StartPage;

    public ContentReference AssetsRoot => Site.SiteAssetsRoot;

    public Uri Url => Site.SiteUrl;

    public IEnumerable<ApplicationHost> GetHosts()
        => Site.Hosts.Where(h => h.Url != null).Select(h => new ApplicationHost(h.Url, ToHostType(h.Type), h.Language)).ToList();

    public ApplicationHost GetPrimaryHost(CultureInfo culture)
    {
        var host = Site.GetPrimaryHost(culture);
        return host?.Url == null ? null : new ApplicationHost(host.Url, ApplicationHostType.Primary, host.Language);
    }

    private static ApplicationHostType ToHostType(HostDefinitionType type) => type switch
    {
        HostDefinitionType.Primary => ApplicationHostType.Primary,
        HostDefinitionType.Edit => ApplicationHostType.Edit,
        HostDefinitionType.RedirectPermanent => ApplicationHostType.RedirectPermanent,
        HostDefinitionType.RedirectTemporary => ApplicationHostType.RedirectTemporary,
        _ => ApplicationHostType.Default,
    };
}
