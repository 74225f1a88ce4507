// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public interface IContentVersionRepository
{
    ContentVersion? LoadCommonDraft(ContentReference contentLink, string languageBranch);
    ContentVersion? LoadPublished(ContentReference contentLink, string languageBranch);
    IEnumerable<ContentVersion> List(ContentReference contentLink);
    void Delete(ContentReference contentLink);
}
