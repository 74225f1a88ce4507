// Part of the CMS stand-in (EPiServer.*): one host name of a site definition.
using System.Globalization;

namespace EPiServer.Web;

public class HostDefinition
{
    public string Name { get; set; } = string.Empty;

    public HostDefinitionType Type { get; set; }

    /// <summary>The language the host serves; null for every language.</summary>
    public CultureInfo? Language { get; set; }

    public Uri Url { get; set; }

    /// <summary>Host and port, as in <see cref="Uri.Authority"/>.</summary>
    public string Authority => Url?.Authority ?? Name;
}
