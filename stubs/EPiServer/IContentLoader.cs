// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;
using EPiServer.Core;

namespace EPiServer;

/// <summary>
/// Declares only the overloads callers use; the CMS interface has more, such as GetAncestors.
/// </summary>
public interface IContentLoader
{
    T Get<T>(ContentReference contentLink) where T : IContentData;
    T Get<T>(ContentReference contentLink, LanguageSelector selector) where T : IContentData;
    T Get<T>(Guid contentGuid, LanguageSelector selector) where T : IContentData;
    bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData;
    bool TryGet<T>(ContentReference contentLink, LanguageSelector selector, out T content) where T : IContentData;
    bool TryGet<T>(ContentReference contentLink, LoaderOptions options, out T content) where T : IContentData;
    bool TryGet<T>(ContentReference contentLink, CultureInfo language, out T content) where T : IContentData;
    IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData;
    IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);
    IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LanguageSelector selector);
}
