// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer;

public interface IContentRepository : IContentLoader
{
    ContentReference Save(IContent content, SaveAction action, AccessLevel access);
    void Delete(ContentReference contentLink, bool forceDelete, AccessLevel access);
    IEnumerable<ReferenceInformation> GetReferencesToContent(ContentReference contentLink, bool excludeDeleted);
}
