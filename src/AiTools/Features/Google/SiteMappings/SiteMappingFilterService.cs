/*
 * Joins the stored site mappings with the unified applications to build the list of linked sites.
 * Both sources are read in full. Each application is then matched to the first mapping whose
 * SiteDefinitionId equals the application Id. Applications without a mapping are left out, and
 * mappings with no matching application never appear. Rows keep the order of the applications.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using EPiServer.Logging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

internal class SiteMappingFilterService : ISiteMappingFilterService
{
    private readonly ISiteMappingLoader _siteMappingLoader;
    private readonly IUnifiedApplicationRepository _unifiedApplicationRepository;
    private ILogger? _logger;

    /// <summary>
    /// Created on first use and then kept in _logger.
    /// </summary>
    protected ILogger Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(SiteMappingFilterService)));

    public SiteMappingFilterService(ISiteMappingLoader siteMappingLoader, IUnifiedApplicationRepository unifiedApplicationRepository)
    {
        _siteMappingLoader = siteMappingLoader;
        _unifiedApplicationRepository = unifiedApplicationRepository;
    }

    public async Task<ListSitesResponse> ListSitesAsync(CancellationToken cancellationToken = default)
    {
        // Mappings come through the loader, so they may be served from its cache rather than read
        // from storage.
        var siteMappings = await _siteMappingLoader.ListAsync();
        var unifiedApplications = await _unifiedApplicationRepository.ListAsync();

        var list = new List<SiteModel>();

        foreach (var application in unifiedApplications)
        {
            var siteMapping = siteMappings.FirstOrDefault(y => y.SiteDefinitionId == application.Id);

            if (siteMapping != null)
            {
                list.Add(new SiteModel
                {
                    Id = siteMapping.Id,
                    SiteName = application.DisplayName,
                    SiteUrl = siteMapping.GscUrl ?? siteMapping.GaUrl,
                    LastSynced = siteMapping.LastSynced,
                });
            }
        }

        return new ListSitesResponse
        {
            Data = list,
        };
    }
}
