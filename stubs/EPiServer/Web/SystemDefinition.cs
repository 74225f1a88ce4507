// Part of the CMS stand-in (EPiServer.*): the content roots shared by every site.
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace EPiServer.Web;

public class SystemDefinition
{
    public static SystemDefinition Current => ServiceLocator.Current.GetInstance<SystemDefinition>();

    public ContentReference RootPage { get; set; } = ContentReference.EmptyReference;

    public ContentReference GlobalAssetsRoot { get; set; } = ContentReference.EmptyReference;
}
