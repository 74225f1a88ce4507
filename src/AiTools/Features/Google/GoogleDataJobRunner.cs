/*
 * Runs one synchronization pass over every site. After the license check it loads all sites and
 * site mappings once. For each site with a start page, it resolves the mapping and the
 * application, then runs every Search Console synchronizer and every Analytics synchronizer whose
 * settings are valid. It stamps the mapping's last-synced time when any synchronizer reports
 * success. A synchronizer signals success with an empty or whitespace string; any other text is
 * treated as a message, written to both the shared log collector and the status callback. The
 * collected log is the job's result.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Analytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google;

internal class GoogleDataJobRunner
{
    private readonly LicenseValidator _licenseValidator;
    private readonly ISiteProvider _siteProvider;
    private readonly ILogCollector _logCollector;
    private readonly ISiteMappingLoader _siteMappingLoader;
    private readonly ISiteMappingRepository _siteMappingRepository;
    private readonly IUnifiedApplicationRepository _unifiedApplicationRepository;
    /// <summary>
    /// Every registered implementation runs in turn for each site, in the order the container
    /// yields them.
    /// </summary>
    private readonly IEnumerable<IGoogleSearchConsoleDataSynchronizer> _gscSynchronizers;
    private readonly IEnumerable<IGoogleAnalyticsDataSynchronizer> _gaSynchronizers;
    private readonly DorvatixOptions _options;

    public GoogleDataJobRunner(LicenseValidator licenseValidator, ISiteProvider siteProvider, ILogCollector logCollector, ISiteMappingLoader siteMappingLoader, ISiteMappingRepository siteMappingRepository, IUnifiedApplicationRepository unifiedApplicationRepository, IEnumerable<IGoogleSearchConsoleDataSynchronizer> gscSynchronizers, IEnumerable<IGoogleAnalyticsDataSynchronizer> gaSynchronizers, DorvatixOptions options)
    {
        _licenseValidator = licenseValidator;
        _siteProvider = siteProvider;
        _logCollector = logCollector;
        _siteMappingLoader = siteMappingLoader;
        _siteMappingRepository = siteMappingRepository;
        _unifiedApplicationRepository = unifiedApplicationRepository;
        _gscSynchronizers = gscSynchronizers;
        _gaSynchronizers = gaSynchronizers;
        _options = options;
    }

    /// <summary>
    /// onStatusChanged receives every progress and skip message. The cancellation token is
    /// forwarded only to the synchronizers and to the last-synced update.
    /// </summary>
    public async Task<string> RunAsync(Action<string> onStatusChanged, CancellationToken cancellationToken = default)
    {
        // Awaited before anything else, so no site data is loaded or synced until the license
        // check has returned.
        await _licenseValidator.EnsureSeoManagerFeatureAsync();

        var sites = await _siteProvider.GetAllAsync();
        // Loaded once per run and matched against each site in memory; clearing the loader cache
        // later does not change this list.
        var siteMappings = await _siteMappingLoader.ListAsync();

        foreach (var site in sites)
        {
            // Set by a blank result from any synchronizer of either kind; it alone decides whether
            // LastSynced is written.
            var hasSynced = false;
            // Sites without a start page are passed over silently: no status message, no update
            // and no cache clearing.
            if (site.StartPage is not null)
            {
                // If several mappings share a site definition id, only the first is used.
                var siteMapping = siteMappings.FirstOrDefault(x => x.SiteDefinitionId == site.Id);
                // This skip and the two below go only to the status callback, not to the returned
                // log. They also bypass RemoveCache.
                if (siteMapping is null)
                {
                    onStatusChanged($"Skip site {site.Name} due to site mapping not found.");
                    continue;
                }

                // Looked up by the mapping's SiteDefinitionId, which equals site.Id after the
                // match above.
                var application = await _unifiedApplicationRepository.GetAsync(siteMapping.SiteDefinitionId);
                if (application is null)
                {
                    onStatusChanged($"Application (ID: {siteMapping.SiteDefinitionId}) not found");
                    continue;
                }

                if (application.Url is null)
                {
                    onStatusChanged($"Application (ID: {siteMapping.SiteDefinitionId}) does not have url");
                    continue;
                }

                // The Search Console and Analytics blocks are independent: invalid settings for
                // one skip only that block. Validity is judged with the configured OAuth flag.
                if (siteMapping.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth))
                {
                    var start = $"&#127757; Start syncing data from Google Search Console for the site {site.Name}.";
                    // Log entries get a trailing <br> and status messages do not, so only the
                    // collected log carries line breaks.
                    _logCollector.AppendLine(start + "<br>");
                    onStatusChanged(start);

                    foreach (var gscSynchronizer in _gscSynchronizers)
                    {
                        var synced = await gscSynchronizer.SyncAsync(siteMapping, application, site.Name, cancellationToken);
                        // For example, if two synchronizers return "" and "Quota exceeded",
                        // hasSynced becomes true and only the second text is logged.
                        if (string.IsNullOrWhiteSpace(synced))
                        {
                            hasSynced = true;
                        }
                        else
                        {
                            _logCollector.AppendLine(synced + "<br>");
                            onStatusChanged(synced);
                        }
                    }

                    // Logged even when every synchronizer returned a message instead of
                    // succeeding.
                    var done = $"Google Search Console data synchronization completed for the site {site.Name}.";
                    _logCollector.AppendLine(done + "<br>");
                    onStatusChanged(done);
                }
                else
                {
                    onStatusChanged($"Skip site {site.Name} due to invalid Google Search Console settings.");
                }

                if (siteMapping.HasValidGoogleAnalyticsSettings(_options.GoogleServices.UseOAuth))
                {
                    var start = $"&#127757; Start syncing data from Google Analytics for the site {site.Name}.";
                    _logCollector.AppendLine(start + "<br>");
                    onStatusChanged(start);

                    foreach (var gaSynchronizer in _gaSynchronizers)
                    {
                        var synced = await gaSynchronizer.SyncAsync(siteMapping, application, site.Name, cancellationToken);
                        if (string.IsNullOrWhiteSpace(synced))
                        {
                            hasSynced = true;
                        }
                        else
                        {
                            _logCollector.AppendLine(synced + "<br>");
                            onStatusChanged(synced);
                        }
                    }

                    var done = $"Google Analytics synchronization data synchronization completed for the site {site.Name}.";
                    _logCollector.AppendLine(done + "<br>");
                    onStatusChanged(done);
                }
                else
                {
                    onStatusChanged($"Skip site {site.Name} due to invalid Google Analytics settings.");
                }

                if (hasSynced)
                {
                    // A partial update keyed by the mapping's Id that touches only LastSynced.
                    // DateTimeOffset.Now records the server's local time with its offset.
                    await _siteMappingRepository.UpdateByIdAsync(siteMapping.Id, new Dictionary<string, object?>
                    {
                        { nameof(SiteMapping.LastSynced), DateTimeOffset.Now }
                    }, cancellationToken);
                }

                // Runs for every site that got past the checks, whether or not anything synced, so
                // the loader does not keep serving a stale LastSynced.
                _siteMappingLoader.RemoveCache();
            }
        }

        return _logCollector.GetLog();
    }
}
