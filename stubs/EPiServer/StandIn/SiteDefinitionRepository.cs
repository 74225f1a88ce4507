// Part of the CMS stand-in (EPiServer.* is not served here): the sites of the content file.
using EPiServer.Web;

namespace EPiServer.StandIn;

public class SiteDefinitionRepository(ContentStore store) : ISiteDefinitionRepository
{
    public IEnumerable<SiteDefinition> List() => store.Sites.ToList();
}
