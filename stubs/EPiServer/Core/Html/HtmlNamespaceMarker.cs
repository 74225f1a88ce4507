// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core.Html;

/// <summary>Text helpers for HTML held in content.</summary>
public static class TextIndexer
{
    public static string StripHtml(string html) => System.Text.RegularExpressions.Regex.Replace(html ?? string.Empty, "<[^>]*>", " ");
}
