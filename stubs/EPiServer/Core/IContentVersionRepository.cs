// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.DataAbstraction;

namespace EPiServer.Core;

public interface IContentVersionRepository
{
    ContentVersion? LoadCommonDraft(ContentReference contentLink, string languageBranch);
    ContentVersion? LoadPublished(ContentReference contentLink, string languageBranch);
    ContentVersion? Load(ContentReference contentLink);
    void Delete(ContentReference contentLink);
}
