// Part of the CMS stand-in (EPiServer.*): the role of a host name of a site.
namespace EPiServer.Web;

public enum HostDefinitionType
{
    Undefined,
    Edit,
    Primary,
    RedirectPermanent,
    RedirectTemporary,
}
