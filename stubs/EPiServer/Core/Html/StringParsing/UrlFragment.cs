// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core.Html.StringParsing;

/// <summary>A URL inside HTML; a permanent link (/link/{guid}.aspx) names the content it points at.</summary>
public class UrlFragment
{
    private readonly string _url;

    public UrlFragment(string url) => _url = url ?? string.Empty;

    public IEnumerable<Guid> ReferencedPermanentLinkIds
    {
        get
        {
            var id = EPiServer.Web.PermanentLinkUtility.GetGuid(_url);
            return id == Guid.Empty ? [] : [id];
        }
    }

    public override string ToString() => _url;
}
