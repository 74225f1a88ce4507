// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer;

/// <summary>A link value held by a URL property.</summary>
public class Url
{
    private readonly string _url;

    public Url(string url) => _url = url ?? string.Empty;

    public bool IsAbsoluteUri => Uri.TryCreate(_url, UriKind.Absolute, out var uri) && !uri.IsFile;

    public bool IsEmpty() => string.IsNullOrEmpty(_url);

    public override string ToString() => _url;
}
