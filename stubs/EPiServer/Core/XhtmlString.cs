// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public class XhtmlString
{
    private readonly string _html;

    public XhtmlString() : this(string.Empty) { }

    public XhtmlString(string html) => _html = html ?? string.Empty;

    public bool IsEmpty => string.IsNullOrWhiteSpace(_html);

    public string ToHtmlString() => _html;

    public override string ToString() => _html;
}
