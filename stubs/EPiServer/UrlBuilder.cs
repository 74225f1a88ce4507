// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer;

/// <summary>A mutable URL (absolute or relative) split into host, path, query and fragment.</summary>
public class UrlBuilder
{
    private static readonly Uri Base = new("http://relative.invalid/");
    private readonly bool _absolute;
    private readonly UriBuilder _builder;

    public UrlBuilder(string url)
    {
        url ??= string.Empty;
        _absolute = Uri.TryCreate(url, UriKind.Absolute, out var absolute) && !absolute.IsFile && !url.StartsWith('/');
        _builder = new UriBuilder(_absolute ? absolute! : new Uri(Base, url));
    }

    public string Host { get => _absolute ? _builder.Host : string.Empty; set => _builder.Host = value; }
    public int Port { get => _builder.Port; set => _builder.Port = value; }
    public string Path { get => _builder.Path; set => _builder.Path = value; }
    public string Query { get => _builder.Query; set => _builder.Query = value?.TrimStart('?') ?? string.Empty; }
    public string Fragment { get => _builder.Fragment; set => _builder.Fragment = value?.TrimStart('#') ?? string.Empty; }
    public Uri Uri => _absolute ? _builder.Uri : new Uri(ToString(), UriKind.Relative);

    public override string ToString()
        => _absolute ? _builder.Uri.ToString() : _builder.Uri.PathAndQuery + _builder.Uri.Fragment;
}
