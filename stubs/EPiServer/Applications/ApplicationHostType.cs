// Part of the CMS stand-in (EPiServer.*): the role of a host name of an application.
namespace EPiServer.Applications;

public enum ApplicationHostType
{
    Default,
    Primary,
    Edit,
    RedirectPermanent,
    RedirectTemporary,
}
