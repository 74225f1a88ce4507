// Part of the CMS stand-in (EPiServer.*): one host name of an application.
using System.Globalization;

namespace EPiServer.Applications;

public class ApplicationHost
{
    public ApplicationHost(Uri url, ApplicationHostType type, CultureInfo? language = null)
    {
        Url = url;
        Type = type;
        Language = language;
    }

    public Uri Url { get; }

    public ApplicationHostType Type { get; }

    /// <summary>The language the host serves; null for every language.</summary>
    public CultureInfo? Language { get; }

    /// <summary>Host and port, as in <see cref="Uri.Authority"/>.</summary>
    public string Authority => Url.Authority;
}
