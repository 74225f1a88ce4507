/*
 * Starts content-issue scans for one site or all sites, then clears stale issue pages and trims
 * text-generation logs. Each entry point first reconciles stored scan profiles with the configured
 * sites, deleting profiles whose site no longer exists. It then hands each site and category to
 * the shared IssueScanner queue, together with that pair's main language. The awaited path runs
 * the queue and the cleanup inline. The input-based path checks publish permissions, enqueues on
 * this instance and runs the scanning and cleanup in a background scope.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Exceptions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners
{
    internal class IssueScannerService : IIssueScannerService
    {
        private readonly ISiteProvider _siteProvider;
        private readonly ILanguageBranchRepository _languageBranchRepository;
        private readonly ISiteProfileRepository _siteProfileRepository;
        private readonly ISiteDefinitionService _siteDefinitionService;
        private readonly ILocalizationService _localizationService;
        private readonly ITextGenerationLogRepository _textGenerationLogRepository;
        private readonly IssueScanner _issueScanner;
        private readonly IIssuePageRepository _issuePageRepository;
        private readonly SiteProfileSynchronizer _siteProfileSynchronizer;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Created lazily by the Logger property, so construction never touches LogManager.
        /// </summary>
        private ILogger _logger;
        /// <summary>
        /// Set only after a successful truncation, so each instance truncates logs at most once; a
        /// failed attempt leaves it false and the next run retries.
        /// </summary>
        private bool _isLogsTruncated;

        public IssueScannerService(
            ISiteProvider siteProvider,
            ILanguageBranchRepository languageBranchRepository,
            ISiteProfileRepository siteProfileRepository,
            ISiteDefinitionService siteDefinitionService,
            ILocalizationService localizationService, 
            ITextGenerationLogRepository textGenerationLogRepository,
            IssueScanner issueScanner,
            IIssuePageRepository issuePageRepository,
            SiteProfileSynchronizer siteProfileSynchronizer,
            IServiceScopeFactory serviceScopeFactory)
        {
            _siteProvider = siteProvider;
            _languageBranchRepository = languageBranchRepository;
            _siteProfileRepository = siteProfileRepository;
            _siteDefinitionService = siteDefinitionService;
            _localizationService = localizationService;
            _textGenerationLogRepository = textGenerationLogRepository;
            _issueScanner = issueScanner;
            _issuePageRepository = issuePageRepository;
            _siteProfileSynchronizer = siteProfileSynchronizer;
            _serviceScopeFactory = serviceScopeFactory;
        }

        protected ILogger Logger => _logger ??= LogManager.GetLogger(typeof(IssueScannerService));

        public Task ScanSiteAsync(Site? site, params SiteProfileCategory[] categories)
            => ScanSiteAsync(site, categories, CancellationToken.None);

        public Task ScanSiteAsync(Site? site, SiteProfileCategory[] categories, CancellationToken cancellationToken)
            => ScanSiteAndWaitAsync(site, categories, cancellationToken);

        /// <summary>
        /// Unlike the input-based overload, this path applies no publish-permission filter and does
        /// not check that a given site is among the configured sites; the site is enqueued as
        /// passed.
        /// </summary>
        public virtual async Task<IReadOnlyList<ScanSiteTaskContext>> ScanSiteAndWaitAsync(Site? site, SiteProfileCategory[] categories, CancellationToken cancellationToken)
        {
            // Non-scanner categories are dropped here, so a call with only such categories
            // enqueues nothing and returns an empty list, although the scanner start and cleanup
            // still run.
            categories = categories
                .Where(x => x.IsIssueScannerCategory())
                .ToArray();

            (List<SiteProfile> siteProfiles, IEnumerable<Site> allSites) = await SyncSiteProfilesAsync();

            (List<Site> sitesToScan, List<ScanSiteTaskContext> runs) = EnqueueScan(
                site,
                allSites,
                siteProfiles,
                categories,
                cancellationToken
            );

            // Awaited before returning, so callers get the enqueued contexts only after scanning
            // and cleanup have finished or been skipped by cancellation.
            await RunQueuedScansAsync(sitesToScan, cancellationToken);
            return runs;
        }

        public async Task<ScanIssuesResponse> ScanSiteAsync(ScanSiteInput input)
        {
            // Non-scanner categories end the call before profiles are synchronised, so nothing is
            // deleted or enqueued.
            if (!input.Category.IsIssueScannerCategory())
            {
                return new ScanIssuesResponse();
            }

            (List<SiteProfile> siteProfilesAvailableToScan, IEnumerable<Site> allSites) = await SyncSiteProfilesAsync();

            Site? siteToScan = !input.SiteDefinitionId.HasValue
                ? null
                : allSites.FirstOrDefault(x => x.Id == input.SiteDefinitionId.Value);

            // A requested id that matches no configured site throws. A site that exists but lacks
            // publish permission returns an empty response without an error. The existence check
            // runs first, so an unknown id always throws.
            if (input.SiteDefinitionId.HasValue && siteToScan == null)
            {
                throw new EntityNotFoundException(string.Format(
                    _localizationService.Translate(() => LocalizationResources.Scanner.SiteHasThisIdNotFound),
                    input.SiteDefinitionId));
            }

            IEnumerable<SiteDefinitionModel> permittedSites =
                await _siteDefinitionService.GetSitesBasedOnPublishPermissionAsync(input.Category);

            var allowedSiteIds = new HashSet<Guid>(permittedSites.Select(x => x.SiteDefinitionId));

            if (input.SiteDefinitionId.HasValue)
            {
                if (!allowedSiteIds.Contains(input.SiteDefinitionId.Value))
                {
                    return new ScanIssuesResponse();
                }
            }

            // With no id given, only permitted sites are scanned. For example, configured sites
            // {S1, S2} with only S1 permitted enqueue S1 alone.
            List<Site> sitesAllowedForScan = allSites.Where(x => allowedSiteIds.Contains(x.Id)).ToList();

            List<SiteProfile> siteProfiles = siteProfilesAvailableToScan
                .Where(x => allowedSiteIds.Contains(x.SiteDefinitionId))
                .ToList();

            (List<Site> sitesToScan, _) = EnqueueScan(
                siteToScan,
                sitesAllowedForScan,
                siteProfiles,
                [input.Category]
            );

            // The delegate builds a new IssueScannerService from the provider it is given rather
            // than reusing this instance. Its _isLogsTruncated therefore starts false. The queue
            // was already filled above, so the background instance only starts scanning and runs
            // cleanup. Failures are logged and the response below returns at once.
            BackgroundScopeRunner.Start(
                _serviceScopeFactory,
                serviceProvider => ActivatorUtilities
                    .CreateInstance<IssueScannerService>(serviceProvider)
                    .RunQueuedScansAsync(sitesToScan),
                ex => Logger.Log(Level.Error, $"Issue scan failed: {ex.Message}", ex));

            return new ScanIssuesResponse();
        }

        /// <summary>
        /// Cancellation is checked only after the scanner call returns. If it was requested,
        /// issue-page deletion and log truncation are both skipped.
        /// </summary>
        private async Task RunQueuedScansAsync(IEnumerable<Site> sitesToScan, CancellationToken cancellationToken = default)
        {
            await _issueScanner.StartScanningSiteAsync();
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            await DeleteUnusedIssuePagesAsync(sitesToScan);
            await TruncateLogsAsync();
        }

        /// <summary>
        /// A null site means every site in allSites. A site whose supported categories do not
        /// intersect the requested ones is skipped, so the returned site list names only sites that
        /// actually received queue entries.
        /// </summary>
        private (List<Site> SitesToScan, List<ScanSiteTaskContext> Runs) EnqueueScan(
            Site? site,
            IEnumerable<Site> allSites,
            List<SiteProfile> siteProfiles,
            IReadOnlyCollection<SiteProfileCategory> categories,
            CancellationToken cancellationToken = default)
        {
            var sitesToScan = new List<Site>();
            var runs = new List<ScanSiteTaskContext>();

            if (site == null)
            {
                foreach (Site siteDefinition in allSites)
                {
                    SiteProfileCategory[] supportedCategories = FilterSupportedCategories(siteDefinition, categories);
                    if (supportedCategories.Length == 0)
                    {
                        continue;
                    }

                    runs.AddRange(EnqueueSiteCategories(siteDefinition, siteProfiles, supportedCategories, cancellationToken));
                    sitesToScan.Add(siteDefinition);
                }
            }
            else
            {
                // The all-sites branch passes the unfiltered profile list, which gives the same
                // result because GetMainLanguage matches on site id anyway.
                List<SiteProfile> siteProfilesForSite = siteProfiles.Where(x => x.SiteDefinitionId == site.Id).ToList();
                SiteProfileCategory[] supportedCategories = FilterSupportedCategories(site, categories);
                if (supportedCategories.Length == 0)
                {
                    return (sitesToScan, runs);
                }

                runs.AddRange(EnqueueSiteCategories(
                    site,
                    siteProfilesForSite,
                    supportedCategories,
                    cancellationToken));
                sitesToScan.Add(site);
            }

            return (sitesToScan, runs);
        }

        private List<ScanSiteTaskContext> EnqueueSiteCategories(
            Site site,
            List<SiteProfile> siteProfiles,
            IReadOnlyCollection<SiteProfileCategory> categories,
            CancellationToken cancellationToken)
        {
            var runs = new List<ScanSiteTaskContext>();
            foreach (SiteProfileCategory category in categories)
            {
                // Resolved per category, because main-language profiles are stored per site and
                // category.
                string mainLanguage = GetMainLanguage(siteProfiles, site, category);
                runs.AddRange(_issueScanner.EnqueueSiteContext(
                    site,
                    mainLanguage,
                    cancellationToken,
                    category));
            }

            return runs;
        }

        /// <summary>
        /// Duplicates collapse through the set. For example, requested [A, B, A] on a site
        /// supporting {A} yields [A]. A null SupportedCategories accepts every issue-scanner
        /// category.
        /// </summary>
        private static SiteProfileCategory[] FilterSupportedCategories(Site site, IReadOnlyCollection<SiteProfileCategory> categories)
        {
            var supportedCategories = new HashSet<SiteProfileCategory>();
            foreach (SiteProfileCategory category in categories)
            {
                if (!category.IsIssueScannerCategory())
                {
                    continue;
                }

                if (site.SupportedCategories == null || site.SupportedCategories.Contains(category))
                {
                    supportedCategories.Add(category);
                }
            }

            return supportedCategories.ToArray();
        }

        /// <summary>
        /// Profiles of non-scanner categories are neither returned nor deleted. For example, sites
        /// {S1, S2} with scanner profiles for S1 and S3 return the S1 profile and delete the S3
        /// profile.
        /// </summary>
        private async Task<(List<SiteProfile>, IEnumerable<Site>)> SyncSiteProfilesAsync()
        {
            List<SiteProfile> allSiteProfiles = await _siteProfileRepository.GetAllAsync();
            List<Site> allSites = (await _siteProvider.GetAllAsync()).ToList();
            List<SiteProfile> siteProfilesToSync = allSiteProfiles
                .Where(x => ((SiteProfileCategory)x.Category).IsIssueScannerCategory())
                .ToList();

            // Without this guard, an empty site list would match no profile, and every
            // issue-scanner profile would be deleted.
            if (allSites.Count == 0 && siteProfilesToSync.Count > 0)
            {
                throw new InvalidOperationException("Cannot synchronize site profiles because the site provider returned no sites.");
            }

            var configuredSiteIds = new HashSet<Guid>(allSites.Select(x => x.Id));
            var siteProfilesToDelete = new List<SiteProfile>();
            var siteProfilesToScan = new List<SiteProfile>();
            foreach (SiteProfile siteProfile in siteProfilesToSync)
            {
                if (configuredSiteIds.Contains(siteProfile.SiteDefinitionId))
                {
                    siteProfilesToScan.Add(siteProfile);
                }
                else
                {
                    siteProfilesToDelete.Add(siteProfile);
                }
            }

            // The synchroniser is called only when there is something to delete.
            if (siteProfilesToDelete.Count > 0)
            {
                await _siteProfileSynchronizer.DeleteSiteProfilesAsync(siteProfilesToDelete);
            }

            return (siteProfilesToScan, allSites);
        }

        /// <summary>
        /// Passes the request's site id and category straight to the scanner and wraps the result
        /// without further checks.
        /// </summary>
        public GetSiteScannerStatusesResponse GetSiteScannerStatuses(GetSiteScannerStatusesRequest request)
        {
            return new GetSiteScannerStatusesResponse
            {
                Data = _issueScanner.GetSiteScannerStatus(request.SiteDefinitionId, request.Category)
            };
        }

        private string GetDefaultLanguage()
        {
            IList<LanguageBranch> enabledLanguages = _languageBranchRepository.ListEnabled();
            if (enabledLanguages.Count == 0)
            {
                throw new EntityNotFoundException(_localizationService
                    .Translate(() => LocalizationResources.Scanner.LanguageNotFound));
            }
            // Takes the first enabled language in the order the repository lists them.
            return enabledLanguages[0].LanguageID;
        }

        /// <summary>
        /// Uses the first profile for this site and category that is flagged as the main language.
        /// If none exists, it falls back to the first enabled language, which throws
        /// EntityNotFoundException when no language is enabled.
        /// </summary>
        [SuppressMessage("Style", "IDE0008:Use explicit type", Justification = "Preference")]
        private string GetMainLanguage(List<SiteProfile> siteProfiles, Site site, SiteProfileCategory category)
        {
            // Category is stored as an int on the profile, so the enum is cast for the comparison.
            var siteProfile = siteProfiles.FirstOrDefault(x =>
                x.SiteDefinitionId == site.Id &&
                x.Category == (int)category &&
                x.IsMainLanguage)?.Language;

            return siteProfile ?? GetDefaultLanguage();
        }

        private async Task TruncateLogsAsync()
        {
            if (!_isLogsTruncated)
            {
                try
                {
                    await _textGenerationLogRepository.TruncateLogsAsync();
                    _isLogsTruncated = true;
                }
                catch (Exception exception)
                {
                    // Errors are logged and swallowed, so a truncation failure never fails the
                    // scan run.
                    Logger.Log(Level.Error, exception.Message, exception);
                }
            }
        }

        private async Task DeleteUnusedIssuePagesAsync(IEnumerable<Site> sites)
        {
            // Distinct guards against a site listed twice. An empty list skips the repository call
            // entirely.
            Guid[] siteIds = sites.Select(x => x.Id).Distinct().ToArray();
            if (siteIds.Length == 0)
            {
                return;
            }

            try
            {
                // Failures are logged, not rethrown, so log truncation still runs after this step.
                await _issuePageRepository.DeleteUnusedAsync(siteIds);
            }
            catch (Exception exception)
            {
                Logger.Log(Level.Error, "Failed to delete unused issue pages.", exception);
            }
        }
    }
}
