// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer;

/// <summary>A URL split into its parts; relative URLs keep an empty host.</summary>
public class UrlBuilder
{
    public UrlBuilder(string url)
    {
        url ??= string.Empty;
        var hash = url.IndexOf('#');
        if (hash >= 0) { Fragment = url[(hash + 1)..]; url = url[..hash]; }
        var q = url.IndexOf('?');
        if (q >= 0) { Query = url[(q + 1)..]; url = url[..q]; }
        if (Uri.TryCreate(url, UriKind.Absolute, out var abs) && (abs.Scheme == Uri.UriSchemeHttp || abs.Scheme == Uri.UriSchemeHttps))
        {
            Scheme = abs.Scheme; Host = abs.Host; Port = abs.IsDefaultPort ? -1 : abs.Port; Path = abs.AbsolutePath;
        }
        else
        {
            Path = url;
        }
    }

    public string Scheme { get; set; } = string.Empty;
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; } = -1;
    public string Path { get; set; } = string.Empty;
    public string Query { get; set; } = string.Empty;
    public string Fragment { get; set; } = string.Empty;

    public bool IsAbsolute => !string.IsNullOrEmpty(Host);

    public Uri Uri => new(ToString(), IsAbsolute ? UriKind.Absolute : UriKind.Relative);

    public override string ToString()
    {
        var s = IsAbsolute ? $"{(string.IsNullOrEmpty(Scheme) ? "http" : Scheme)}://{Host}{(Port > 0 ? ":" + Port : "")}" : string.Empty;
        s += Path;
        if (!string.IsNullOrEmpty(Query)) s += "?" + Query.TrimStart('?');
        if (!string.IsNullOrEmpty(Fragment)) s += "#" + Fragment.TrimStart('#');
        return s;
    }
}
