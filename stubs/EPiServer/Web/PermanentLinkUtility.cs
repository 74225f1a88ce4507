// Part of the CMS stand-in (EPiServer.*): permanent links of the form ~/link/{guid:N}.aspx.
using System.Text.RegularExpressions;
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace EPiServer.Web;

public static class PermanentLinkUtility
{
    private static readonly Regex LinkPattern = new(@"/link/(?<guid>[0-9a-fA-F]{32})\.aspx", RegexOptions.Compiled);

    public static string GetPermanentLinkVirtualPath(Guid guid, string extension = ".aspx")
        => $"~/link/{guid:N}{extension}";

    /// <summary>The content guid in a permanent link, or <see cref="Guid.Empty"/>.</summary>
    public static Guid GetGuid(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return Guid.Empty;
        }

        var match = LinkPattern.Match(url);
        return match.Success ? Guid.ParseExact(match.Groups["guid"].Value, "N") : Guid.Empty;
    }

    /// <summary>The content with that guid, or the empty reference.</summary>
    public static ContentReference FindContentReference(Guid guid)
    {
        if (guid == Guid.Empty)
        {
            return ContentReference.EmptyReference;
        }

        try
        {
            var content = ServiceLocator.Current.GetInstance<IContentLoader>().Get<IContent>(guid, LanguageSelector.MasterLanguage());
            return content?.ContentLink ?? ContentReference.EmptyReference;
        }
        catch (ContentNotFoundException)
        {
            return ContentReference.EmptyReference;
        }
    }
}
