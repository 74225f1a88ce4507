/*
 * Serves all site mappings from a shared memory cache under the "SiteMapping" key and reads the
 * repository only on a miss. GetAsync searches that same list. RemoveCache drops the entry so that
 * the next ListAsync reloads it from storage.
 */
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Microsoft.Extensions.Caching.Memory;
using System.Linq;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

internal class SiteMappingLoader : ISiteMappingLoader
{
    private readonly ISiteMappingRepository _repository;
    private readonly IAiAssistantMemoryCache _memoryCache;

    public SiteMappingLoader(
        ISiteMappingRepository repository,
        IAiAssistantMemoryCache memoryCache)
    {
        _repository = repository;
        _memoryCache = memoryCache;
    }

    public async Task<List<SiteMapping>> ListAsync()
    {
        // A missing entry and an entry of another type both count as a miss.
        if (_memoryCache.Get("SiteMapping") is not List<SiteMapping> data)
        {
            data = await _repository.GetAllAsync();
            _memoryCache.SetWithSize("SiteMapping", data, 2048);
        }

        return data;
    }

    public async Task<SiteMapping> GetAsync(Guid id)
    {
        var siteMappings = await ListAsync();
        // Returns null when no mapping has the given Id.
        return siteMappings?.FirstOrDefault(x => x.Id == id);
    }

    public void RemoveCache() => _memoryCache.Remove("SiteMapping");
}
