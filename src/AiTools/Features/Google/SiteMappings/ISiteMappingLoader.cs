/*
 * Loads site mappings, all of them or one by id. RemoveCache, a synchronous call, drops whatever
 * the loader holds cached.
 */
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using EPiServer;
using Microsoft.Extensions.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public interface ISiteMappingLoader
{
    Task<List<SiteMapping>> ListAsync();
    Task<SiteMapping> GetAsync(Guid id);
    void RemoveCache();
}
