// Part of the CMS stand-in (EPiServer.*): the mode a request or URL is made for.
namespace EPiServer.Web;

public enum ContextMode
{
    Undefined,
    Default,
    Edit,
    Preview,
}
