/*
 * Scans every site in turn and builds an HTML-formatted log of the run, which it returns as the
 * job result. For each site it asks the scanner service to check the issue categories the site
 * supports, appends each category's log and totals its errors. It then reads the stored site
 * profiles for every issue category in all enabled languages to summarise how many items or pages
 * are still missing. Progress goes both to the shared log collector and to the status callback,
 * and cancellation is honoured between sites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using EPiServer.DataAbstraction;
using EPiServer.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners
{
    internal class IssueScanningJobRunner
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(IssueScanningScheduledJob));

        private readonly IssueScannerService _issueScannerService;
        private readonly ISiteProvider _siteProvider;
        private readonly ISiteProfileRepository _siteProfileRepository;
        private readonly ILogCollector _logCollector;
        private readonly ILanguageBranchRepository _languageBranchRepository;

        public IssueScanningJobRunner(
            IssueScannerService issueScannerService,
            ISiteProvider siteProvider,
            ISiteProfileRepository siteProfileRepository,
            ILogCollector logCollector,
            ILanguageBranchRepository languageBranchRepository)
        {
            _issueScannerService = issueScannerService;
            _siteProvider = siteProvider;
            _siteProfileRepository = siteProfileRepository;
            _logCollector = logCollector;
            _languageBranchRepository = languageBranchRepository;
        }

        /// <summary>
        /// The callback is invoked directly, so it must not be null. Cancellation is checked only
        /// before each site starts; a site already being scanned relies on the token passed to the
        /// scanner.
        /// </summary>
        public async Task<string> RunAsync(Action<string> onStatusChanged, CancellationToken cancellationToken = default)
        {
            var sites = await _siteProvider.GetAllAsync();

            foreach (var site in sites)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    _logCollector.AppendLine("&#9209; The scan was stopped.<br>");
                    onStatusChanged.Invoke("The scan was stopped.");
                    break;
                }

                try
                {
                    _logCollector.AppendLine($"&#127757; Start scanning <b>{site.Name}</b>...<br>");
                    onStatusChanged.Invoke($"Start scanning the site {site.Name}");

                    // A null category list falls back to every issue scanner category, but a
                    // non-null list containing none of them yields an empty array rather than the
                    // fallback.
                    var result = await _issueScannerService
                        .ScanSiteAndWaitAsync(site, site.SupportedCategories?.Where(x => x.IsIssueScannerCategory()).ToArray() ?? SiteProfileCategoryExtensions.IssueScannerCategories, cancellationToken);

                    var errorCount = 0;
                    // Error counts are summed over every category of every result; for example,
                    // results with counts {2} and {1, 0} give 3, which selects the warning
                    // message.
                    foreach (var item in result)
                    {
                        _logCollector.Append(item.Log.GetLog());
                        errorCount += item.Log.CategoryErrorCount.Values.Sum();
                    }

                    if (errorCount > 0)
                    {
                        _logCollector.AppendLine($"&#9888; <b>{site.Name}:</b> Scanning completed with {errorCount} errors.<br>");
                        onStatusChanged.Invoke($"Scan {site.Name} completed with {errorCount} errors");
                    }
                    else
                    {
                        _logCollector.AppendLine($"&#9989; <b>{site.Name}:</b> Scanning completed successfully.<br>");
                        onStatusChanged.Invoke($"Scanned {site.Name} successfully.");
                    }

                    var categoryStats = new Dictionary<SiteProfileCategory, SiteProfileStatistic>();
                    var languages = _languageBranchRepository.ListEnabled().Select(x => x.LanguageID);
                    foreach (var category in SiteProfileCategoryExtensions.IssueScannerCategories)
                    {
                        // Profiles are queried per category for every enabled language; rows for
                        // another site id are skipped below even though the query is keyed by this
                        // site.
                        var profiles = await _siteProfileRepository.ProjectManyAsync(site.Id, category, languages, false);

                        foreach (var profile in profiles)
                        {
                            if (profile.SiteDefinitionId != site.Id)
                            {
                                continue;
                            }

                            // An entry is created only when a profile is seen, so categories
                            // without stored profiles are left out of the summary entirely.
                            if (!categoryStats.TryGetValue(profile.Category, out var stat))
                            {
                                stat = new SiteProfileStatistic();
                                categoryStats.Add(profile.Category, stat);
                            }

                            // Content profiles add to the item totals and the metadata branch adds
                            // to the page totals; a profile of any other category still gets an
                            // empty entry but adds nothing.
                            if (profile.Category == SiteProfileCategory.Content)
                            {
                                stat.TotalMissingItems += profile.TotalMissing;
                                stat.TotalItems += profile.TotalItems;
                            }
                            else if (category == SiteProfileCategory.Metadata)
                            {
                                stat.TotalUnresolvedIssuePages += profile.TotalUnresolvedIssuePages;
                                stat.TotalIssuePages += profile.TotalIssuePages;
                            }
                        }
                    }

                    if (categoryStats.Keys.Count > 0)
                    {
                        var summary = new StringBuilder("Found ");
                        // Categories are ordered by enum value. With content at 3/10 and metadata
                        // at 2/5, the text reads "Found 3/10 … items missing." followed on a new
                        // line by "2/5 … pages missing."; Trim removes only the final line break.
                        foreach (var category in categoryStats.Keys.OrderBy(key => key))
                        {
                            var stat = categoryStats[category];
                            if (category == SiteProfileCategory.Content)
                            {
                                summary.AppendLine($"{stat.TotalMissingItems}/{stat.TotalItems} {category.GetDescription()} items missing. ");
                            }
                            else if (category == SiteProfileCategory.Metadata)
                            {
                                summary.AppendLine($"{stat.TotalUnresolvedIssuePages}/{stat.TotalIssuePages} {category.GetDescription()} pages missing. ");
                            }
                        }

                        _logCollector.AppendLine($"{summary.ToString().Trim()}<br>");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Critical(ex.Message, ex);
                    _logCollector.AppendLine($"An error occurs while scanning the {site.Name} site: {ex.Message}.<br>");
                    onStatusChanged.Invoke($"An error occurs while scanning the {site.Name} site: {ex.Message}.");
                }
            }

            // The returned text is everything the collector holds, including lines from failed
            // sites and the stop notice.
            return _logCollector.GetLog();
        }

        /// <summary>
        /// Per-category running totals: content uses the item pair and metadata the issue-page
        /// pair, so the other pair stays zero.
        /// </summary>
        private class SiteProfileStatistic
        {
            public int TotalMissingItems { get; set; }
            public int TotalItems { get; set; }
            public int TotalUnresolvedIssuePages { get; set; }
            public int TotalIssuePages { get; set; }
        }
    }
}
