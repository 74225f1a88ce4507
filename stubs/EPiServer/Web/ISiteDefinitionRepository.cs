// Part of the CMS stand-in (EPiServer.*): the list of sites the CMS serves.
namespace EPiServer.Web;

public interface ISiteDefinitionRepository
{
    IEnumerable<SiteDefinition> List();
}
