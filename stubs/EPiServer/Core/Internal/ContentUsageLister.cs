// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.DataAbstraction;
namespace EPiServer.Core.Internal;

internal static class ContentUsageLister
{
    public static IList<ContentUsage> List(IContentLoader loader, ContentType contentType)
        => loader.GetDescendents(ContentReference.EmptyReference)
            .Select(link => loader.TryGet(link, out IContent c) ? c : null)
            .Where(c => c is not null && c.ContentTypeID == contentType.ID)
            .Select(c => new ContentUsage { ContentLink = c!.ContentLink, LanguageBranch = c.LanguageBranch(), Name = c.Name })
            .ToList();
}
