// Part of the CMS stand-in (EPiServer.*): the applications, one per site definition.
using EPiServer.Web;

namespace EPiServer.Applications;

public class ApplicationRepository(ISiteDefinitionRepository siteDefinitionRepository) : IApplicationRepository
{
    public Task<IEnumerable<Application>> ListAsync()
        => Task.FromResult<IEnumerable<Application>>(siteDefinitionRepository.List().Select(s => new Website(s)).ToList());
}
