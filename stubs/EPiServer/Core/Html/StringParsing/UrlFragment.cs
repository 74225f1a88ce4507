// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Text.RegularExpressions;

namespace EPiServer.Core.Html.StringParsing;

/// <summary>A URL found in HTML; knows the permanent-link ids (~/link/{guid}.aspx) it refers to.</summary>
public class UrlFragment(string url)
{
    private static readonly Regex LinkPattern = new(@"/link/(?<guid>[0-9a-fA-F]{32})\.aspx", RegexOptions.Compiled);

    public IEnumerable<Guid> ReferencedPermanentLinkIds
        => LinkPattern.Matches(url ?? string.Empty).Select(m => Guid.ParseExact(m.Groups["guid"].Value, "N")).ToList();

    public override string ToString() => url;
}
