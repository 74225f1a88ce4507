/*
 * Works out which days in the last sixty lack a daily Search Console checkpoint for a site
 * mapping. It fetches page and page-keyword metrics for the span from the oldest to the newest
 * such day, and keeps only rows dated on a missing day. It then registers the pages and keywords
 * seen, reads them back with the stored metrics, and splits the fetched rows into inserts and
 * updates. Checkpoints are written only when both fetches succeed, and only for days old enough to
 * have settled data. Fetch errors and exceptions are gathered into one returned message instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Analytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

/// <summary>
/// Synchronizes per-day GSC page and keyword metrics for the days that are
/// missing within the retention window.
/// </summary>
internal class PerDayGoogleSearchAnalyticSynchronizer : GoogleSearchAnalyticSynchronizerBase, IGoogleSearchConsoleDataSynchronizer
{
    private const int _retentionDays = 60;     // size of the per-day sync window in days
    private const int _safetyBufferDays = 3;   // GSC data lags GA4 by ~2-3 days
    private readonly IGscPageRepository _pageRepository;
    private readonly IGscKeywordRepository _keywordRepository;
    private readonly IGoogleSearchAnalyticSiteService _googleSearchAnalyticSiteService;
    private readonly ISyncCheckpointRepository _syncCheckpointRepository;
    private readonly IGscPageKeywordRepository _pageKeywordRepository;

    public PerDayGoogleSearchAnalyticSynchronizer(IGoogleSearchAnalyticSiteService googleSearchAnalyticSiteService,
        IGscPageRepository pageRepository,
        IGscKeywordRepository keywordRepository,
        ISyncCheckpointRepository syncCheckpointRepository,
        IGscPageKeywordRepository pageKeywordRepository)
    {
        _googleSearchAnalyticSiteService = googleSearchAnalyticSiteService;
        _pageRepository = pageRepository;
        _keywordRepository = keywordRepository;
        _syncCheckpointRepository = syncCheckpointRepository;
        _pageKeywordRepository = pageKeywordRepository;
    }

    // Per-day GSC data: range-based sync is wrong here because
    // gaps in fetched days would still mark the whole range as synced in the registry.
    public async Task<string> SyncAsync(SiteMapping siteMapping, UnifiedApplication application, string siteName, CancellationToken cancellationToken)
    {
        List<string> errors = new();

        try
        {
            DateTime today = DateTime.UtcNow.Date;
            // The window is counted back from the UTC date, not local time. With today as day D it
            // starts at day D-60, and the checkpoint query, the missing-day search and the
            // page-keyword delete all share these bounds.
            DateTime dailyFromDate = today.AddDays(-_retentionDays);

            List<SyncCheckpoint> syncedGscDays = await _syncCheckpointRepository.GetManyAsync(
                siteMappingId: siteMapping.Id,
                startDate: dailyFromDate,
                endDate: today,
                serviceType: ServiceType.GoogleSearchConsole,
                periodTypes: new[] { GscPeriodType.Daily },
                cancellationToken: cancellationToken);

            // First-sync looks the same as steady-state: only the days in our retention
            // window are missing, so a fresh site pulls 60 days of per-day data.
            List<DateTime> missingDates = DateTimeHelper.GetMissingDays(syncedGscDays.Select(x => x.StartDate),
                dailyFromDate, today);

            // Returning here skips the fetches, all writes and the checkpoint delete below.
            if (missingDates.Count == 0)
                return "No new date for data sync.";

            // Both fetches cover one continuous span, so with missing days 50 and 10 days back the
            // request spans 41 days, including days that already have checkpoints; the filter
            // further down drops rows for those days.
            DateTime oldestMissingDay = missingDates.Min();
            DateTime newestMissingDay = missingDates.Max();

            // Case-insensitive sets mean a page or keyword spelled two ways that differ only in
            // letter case is registered once.
            HashSet<string> pages = new(StringComparer.OrdinalIgnoreCase);
            HashSet<string> keywords = new(StringComparer.OrdinalIgnoreCase);
            List<SitePageKeywordAnalyticModel> metricsToSync = new();

            Result<List<SitePageKeywordAnalyticModel>> getPageKeywordDataResult = await _googleSearchAnalyticSiteService.GetPageKeywordsMetricsAsync(
                siteMapping,
                application,
                oldestMissingDay,
                newestMissingDay,
                isPeriodic: false,
                cancellationToken: cancellationToken);

            // A result with no data counts as a failure even when it is not marked as one, and its
            // message is still recorded.
            bool failToGetPageKeywordData = getPageKeywordDataResult.IsFailure || getPageKeywordDataResult.Data is null;

            if (failToGetPageKeywordData)
                errors.Add(getPageKeywordDataResult.Message);

            // Page-level metrics are fetched in a separate call from the page+keyword metrics.
            Result<List<SitePageKeywordAnalyticModel>> getPageDataResult = await _googleSearchAnalyticSiteService.GetPagesMetricsAsync(
                siteMapping,
                application,
                oldestMissingDay,
                newestMissingDay,
                isPeriodic: false,
                cancellationToken: cancellationToken);

            bool failToGetPagesData = getPageDataResult.IsFailure || getPageDataResult.Data is null;

            if (failToGetPagesData)
                errors.Add(getPageDataResult.Message);

            // When both fetches fail nothing is written, and the returned message carries both
            // errors.
            if (failToGetPageKeywordData && failToGetPagesData)
                return CombineMessage(errors, siteName, nameof(PerDayGoogleSearchAnalyticSynchronizer));

            // With only one fetch failed, the other fetch's rows are still stored below. This flag
            // then withholds every checkpoint, so all missing days are fetched again on the next
            // run.
            bool partiallyFailed = failToGetPageKeywordData || failToGetPagesData;

            // Collect from both calls, limited to the missing days. Page calls supply per-page
            // totals; page+keyword calls supply the per-(page, keyword) breakdown.
            IEnumerable<SitePageKeywordAnalyticModel> combined = (getPageKeywordDataResult.Data ?? new List<SitePageKeywordAnalyticModel>())
                .Concat(getPageDataResult.Data ?? new List<SitePageKeywordAnalyticModel>())
                .Where(x => x.Date.HasValue && missingDates.Contains(x.Date.Value));

            foreach (SitePageKeywordAnalyticModel analyticsModel in combined)
            {
                // Rows with an empty page or keyword are still kept for syncing; only the name
                // sets skip them.
                if (!string.IsNullOrEmpty(analyticsModel.Page))
                    pages.Add(analyticsModel.Page);

                if (!string.IsNullOrEmpty(analyticsModel.Keyword))
                    keywords.Add(analyticsModel.Keyword);

                metricsToSync.Add(analyticsModel);
            }

            await _pageRepository.SyncAsync(siteMapping.Id, pages);
            await _keywordRepository.SyncAsync(siteMapping.Id, keywords);
            await _pageKeywordRepository.DeleteManyAsync(siteMapping.Id, dailyFromDate, today, cancellationToken);

            // These reads come after the page and keyword sync above, so the lists handed on
            // reflect what that sync stored.
            List<GscPage> existingPages = await _pageRepository.GetManyAsync(siteMapping.Id, cancellationToken);
            List<GscKeyword> existingKeywords = await _keywordRepository.GetManyAsync(siteMapping.Id, cancellationToken);
            List<GscPageKeyword> existingMetricsInRange = await _pageKeywordRepository.GetManyAsync(siteMapping.Id, missingDates, cancellationToken);
            (List<GscPageKeyword> pageKeywordToInsert, List<GscPageKeyword> pageKeywordToUpdate) = ProcessMetricsForSyncing(siteMapping, existingPages, existingKeywords, existingMetricsInRange, metricsToSync);

            if (pageKeywordToInsert.Count > 0)
                await _pageKeywordRepository.BulkInsertAsync(pageKeywordToInsert, cancellationToken: cancellationToken);

            // Updates touch only impressions, clicks, position and date, so other columns of
            // existing rows stay as stored.
            if (pageKeywordToUpdate.Count > 0)
                await _pageKeywordRepository.BulkUpdateAsync(pageKeywordToUpdate,
                    new Expression<Func<GscPageKeyword, object>>[]
                    {
                        x => x.Impressions,
                        x => x.Clicks,
                        x => x.Position,
                        x => x.Date
                    },
                    cancellationToken: cancellationToken);

            // No days are marked as synced when either fetch failed, so the next run retries them.
            // Only mark days up to (today - safetyBuffer) as synced. GSC data lags GA4 by ~2-3
            // days; recent days stay unmarked so they are re-pulled on the next sync
            // until GSC catches up.
            DateTime toSaveCheckPointDay = today.AddDays(-_safetyBufferDays);

            // This is a deferred query, so Any and the bulk insert each run it and build their own
            // checkpoint objects.
            IEnumerable<SyncCheckpoint> syncCheckpointsToInsert = partiallyFailed
                ? Array.Empty<SyncCheckpoint>()
                : missingDates
                    .Where(x => x <= toSaveCheckPointDay)
                    .Select(x => new SyncCheckpoint
                    {
                        StartDate = x.Date,
                        EndDate = x.Date,
                        PeriodType = (int)GscPeriodType.Daily,
                        ServiceType = (int)ServiceType.GoogleSearchConsole,
                        SiteMappingId = siteMapping.Id
                    });

            if (syncCheckpointsToInsert.Any())
                await _syncCheckpointRepository.BulkInsertAsync(syncCheckpointsToInsert, cancellationToken: cancellationToken);

            await _syncCheckpointRepository.DeleteManyAsync(siteMapping.Id, dailyFromDate, toSaveCheckPointDay, ServiceType.GoogleSearchConsole, new[] { GscPeriodType.Daily }, cancellationToken);

            return CombineMessage(
                errors,
                siteName,
                nameof(PerDayGoogleSearchAnalyticSynchronizer));
        }
        catch (Exception e)
        {
            // This also catches cancellation. Writes made before the exception stay in place, and
            // if it came before the checkpoint insert, no checkpoints are added.
            errors.Add(e.Message);
        }

        // Reached only after an exception, since every other path returns inside the try.
        return CombineMessage(errors, siteName, nameof(PerDayGoogleSearchAnalyticSynchronizer));
    }
}
