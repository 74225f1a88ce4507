// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public static class ContentExtensions
{
    /// <summary>The language branch of localizable content, else empty.</summary>
    public static string LanguageBranch(this IContent content) => (content as ILocalizable)?.Language?.Name ?? string.Empty;

    /// <summary>The content's own class (the stand-in creates no proxies, so this is its type).</summary>
    public static Type GetOriginalType(this object instance) => instance.GetType();
}
