// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAbstraction;

public interface IContentTypeRepository
{
    ContentType? Load(int id);
    ContentType? Load(Guid guid);
    ContentType? Load(Type modelType);
    IEnumerable<ContentType> List();
}
