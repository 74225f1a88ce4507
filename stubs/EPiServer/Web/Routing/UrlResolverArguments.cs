// Part of the CMS stand-in (EPiServer.*): how a URL to content is made.
namespace EPiServer.Web.Routing;

public class UrlResolverArguments
{
    public ContextMode ContextMode { get; set; } = ContextMode.Default;

    /// <summary>Give a URL with scheme and host even where a relative one would do.</summary>
    public bool ForceAbsolute { get; set; }
}
