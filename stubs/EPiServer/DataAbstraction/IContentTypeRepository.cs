// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.DataAbstraction;

public interface IContentTypeRepository
{
    ContentType? Load(Guid guid);
    ContentType? Load(int id);
    ContentType? Load(Type modelType);
    ContentType? Load(string name);
    IEnumerable<ContentType> List();
}
