// Part of the CMS stand-in (EPiServer.*): options of the CMS edit UI.
namespace EPiServer.Web;

public class UIOptions
{
    /// <summary>Where the edit UI lives; "~" stands for the site root.</summary>
    public Uri EditUrl { get; set; } = new("~/EPiServer/CMS/", UriKind.Relative);
}
