/*
 * Synchronizes periodic search metrics for one site. For weekly and then monthly periods, it finds
 * the periods in the retention window that have no checkpoint, fetches their metrics from the site
 * service, and gathers page names, keywords and metric rows into collections shared by both
 * passes. SyncAsync then syncs the page and keyword lists, applies the retention window to stored
 * metrics, and loads the existing rows for the fetched ranges. It splits the new rows into inserts
 * and updates and saves them. Last, it writes checkpoints for ranges that fully succeeded and are
 * old enough, so those ranges are skipped on later runs. Errors are collected and returned as one
 * combined message rather than thrown.
 */
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Analytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

internal class PeriodicGoogleSearchAnalyticSynchronizer : GoogleSearchAnalyticSynchronizerBase, IGoogleSearchConsoleDataSynchronizer
{
    private IGoogleSearchAnalyticSiteService _googleSearchAnalyticSiteService;
    private IGscPageRepository _gscPageRepository;
    private IGscKeywordRepository _gscKeywordRepository;
    private ISyncCheckpointRepository _syncCheckpointRepository;
    private readonly IGscPageKeywordPeriodicRepository _gscPageKeywordPeriodicRepository;

    /// <summary>
    /// Passed to the segment builders as the number of weekly and monthly periods that make up the
    /// retention window.
    /// </summary>
    private const int _retentionWeeks = 24;
    private const int _retentionMonths = 12;
    /// <summary>
    /// Periods ending within this many days of today get no checkpoint, so they are fetched again
    /// on the next run.
    /// </summary>
    private const int _safetyBufferDays = 3;

    public PeriodicGoogleSearchAnalyticSynchronizer(
        IGoogleSearchAnalyticSiteService googleSearchAnalyticSiteService,
        IGscPageRepository pageRepository,
        IGscKeywordRepository keywordRepository,
        ISyncCheckpointRepository syncCheckpointRepository,
        IGscPageKeywordPeriodicRepository periodicRepository)
    {
        _googleSearchAnalyticSiteService = googleSearchAnalyticSiteService;
        _gscPageRepository = pageRepository;
        _gscKeywordRepository = keywordRepository;
        _syncCheckpointRepository = syncCheckpointRepository;
        _gscPageKeywordPeriodicRepository = periodicRepository;
    }

    public async Task<string> SyncAsync(SiteMapping siteMapping, UnifiedApplication application, string siteName, CancellationToken cancellationToken)
    {
        List<string> errors = [];

        try
        {
            // Both passes add to these sets, so a page or keyword seen in both weekly and monthly
            // data is kept once; the comparison ignores case.
            HashSet<string> pages = new(StringComparer.OrdinalIgnoreCase);
            HashSet<string> keywords = new(StringComparer.OrdinalIgnoreCase);
            List<PeriodicSitePageKeywordAnalyticModel> metricsToSync = [];

            DateTime today = DateTime.UtcNow.Date;
            PopulatePeriodicMetricsToSyncResult weeklyResult = await PopulatePeriodicMetricsToSyncAsync(siteMapping, application, today, pages, keywords, GscPeriodType.Weekly, metricsToSync, cancellationToken);
            // The monthly pass appends to the same metricsToSync list as the weekly pass, so one
            // list holds rows of both period types.
            PopulatePeriodicMetricsToSyncResult monthlyResult = await PopulatePeriodicMetricsToSyncAsync(siteMapping, application, today, pages, keywords, GscPeriodType.Monthly, metricsToSync, cancellationToken);

            if (weeklyResult.Errors.Any())
            {
                errors.AddRange(weeklyResult.Errors);
            }

            if (monthlyResult.Errors.Any())
            {
                errors.AddRange(monthlyResult.Errors);
            }

            // This branch also runs when every missing range failed both fetches, because such
            // ranges are removed from SyncRanges.
            if (weeklyResult.SyncRanges.Count == 0 && monthlyResult.SyncRanges.Count == 0)
            {
                errors.Add("No new period for data sync.");
                return CombineMessage(errors, siteName, nameof(PeriodicGoogleSearchAnalyticSynchronizer));
            }

            // The page and keyword lists are synced before they are read back below, so the lists
            // read back reflect this sync.
            await _gscPageRepository.SyncAsync(siteMapping.Id, pages);
            await _gscKeywordRepository.SyncAsync(siteMapping.Id, keywords);
            // Each call hands over the full window of its period type, from its earliest segment
            // start to its latest segment end.
            await _gscPageKeywordPeriodicRepository.DeleteManyAsync(siteMapping.Id, weeklyResult.RangeToKeepData.FromDate, weeklyResult.RangeToKeepData.ToDate, GscPeriodType.Weekly, cancellationToken);
            await _gscPageKeywordPeriodicRepository.DeleteManyAsync(siteMapping.Id, monthlyResult.RangeToKeepData.FromDate, monthlyResult.RangeToKeepData.ToDate, GscPeriodType.Monthly, cancellationToken);

            List<GscPage> existingPages = await _gscPageRepository.GetManyAsync(siteMapping.Id, cancellationToken);
            List<GscKeyword> existingKeywords = await _gscKeywordRepository.GetManyAsync(siteMapping.Id, cancellationToken);
            // Only ranges fetched in this run are loaded, so ProcessMetricsForSyncing compares the
            // new rows against stored rows for those periods alone.
            List<GscPageKeywordPeriodic> existingWeeklyMetrics = await _gscPageKeywordPeriodicRepository.GetManyAsync(siteMapping.Id, weeklyResult.SyncRanges, GscPeriodType.Weekly, cancellationToken);
            List<GscPageKeywordPeriodic> existingMonthlyMetrics = await _gscPageKeywordPeriodicRepository.GetManyAsync(siteMapping.Id, monthlyResult.SyncRanges, GscPeriodType.Monthly, cancellationToken);
            (List<GscPageKeywordPeriodic> recordsToAdd, List<GscPageKeywordPeriodic> recordsToUpdate) = ProcessMetricsForSyncing(siteMapping, existingPages, existingKeywords, [.. existingWeeklyMetrics, .. existingMonthlyMetrics], metricsToSync);

            //Save
            if (recordsToAdd.Count > 0)
            {
                await _gscPageKeywordPeriodicRepository.BulkInsertAsync(recordsToAdd, false, cancellationToken);
            }

            if (recordsToUpdate.Count > 0)
            {
                // Only these properties are listed for the update.
                await _gscPageKeywordPeriodicRepository.BulkUpdateAsync(recordsToUpdate, [x => x.Impressions, x => x.Clicks, x => x.Position, x => x.StartDate, x => x.EndDate, x => x.PeriodType], cancellationToken);
            }

            DateTime limitCheckPointDay = today.AddDays(-_safetyBufferDays);
            // Uses the earlier of the window end and today minus the buffer. Example: today is the
            // 20th and the window ends on the 19th, so the cap is the 17th, and a weekly range
            // ending on the 18th gets no checkpoint.
            DateTime toSaveWeeklyCheckPointDay = weeklyResult.RangeToKeepData.ToDate < limitCheckPointDay ? weeklyResult.RangeToKeepData.ToDate : limitCheckPointDay;
            DateTime toSaveMonthlyCheckPointDay = monthlyResult.RangeToKeepData.ToDate < limitCheckPointDay ? monthlyResult.RangeToKeepData.ToDate : limitCheckPointDay;
            // A range gets a checkpoint only if both of its fetches succeeded and it ends on or
            // before the cap. A partially failed range still has its fetched rows saved above, but
            // it stays uncheckpointed and is fetched again on the next run. The Except calls match
            // because every range in these collections is taken from the same missingDateRanges
            // list.
            IEnumerable<SyncCheckpoint> newCheckpoints =
                weeklyResult.SyncRanges
                    .Except(weeklyResult.PartiallyFailedRanges)
                    .Where(x => x.ToDate <= toSaveWeeklyCheckPointDay)
                        .Select(x => GoogleDataSynchronizerBase.MapSyncCheckpoint(siteMapping, x, GscPeriodType.Weekly, ServiceType.GoogleSearchConsole))
                .Concat(
                    monthlyResult.SyncRanges
                    .Except(monthlyResult.PartiallyFailedRanges)
                    .Where(x => x.ToDate <= toSaveMonthlyCheckPointDay)
                        .Select(x => GoogleDataSynchronizerBase.MapSyncCheckpoint(siteMapping, x, GscPeriodType.Monthly, ServiceType.GoogleSearchConsole)));

            if (newCheckpoints.Any())
            {
                await _syncCheckpointRepository.BulkInsertAsync(newCheckpoints, false, cancellationToken);
            }

            await _syncCheckpointRepository.DeleteManyAsync(siteMapping.Id, weeklyResult.RangeToKeepData.FromDate, toSaveWeeklyCheckPointDay, ServiceType.GoogleSearchConsole, [GscPeriodType.Weekly], cancellationToken);
            await _syncCheckpointRepository.DeleteManyAsync(siteMapping.Id, monthlyResult.RangeToKeepData.FromDate, toSaveMonthlyCheckPointDay, ServiceType.GoogleSearchConsole, [GscPeriodType.Monthly], cancellationToken);
        }
        catch (Exception ex)
        {
            // Earlier errors are kept, and writes that already finished are not rolled back here.
            errors.Add(ex.Message);
        }

        return CombineMessage(errors, siteName, nameof(PeriodicGoogleSearchAnalyticSynchronizer));
    }

    private async Task<PopulatePeriodicMetricsToSyncResult> PopulatePeriodicMetricsToSyncAsync(
        SiteMapping siteMapping,
        UnifiedApplication application,
        DateTime today,
        HashSet<string> pages,
        HashSet<string> keywords,
        GscPeriodType periodType,
        List<PeriodicSitePageKeywordAnalyticModel> metricsToSync,
        CancellationToken cancellationToken = default)
    {
        List<string> errors = [];
        // A value outside the enum is rejected before any repository or API call. Any other value that is not
        // Weekly is handled as monthly.
        if (!Enum.IsDefined(periodType))
        {
            throw new NotSupportedException();
        }

        IReadOnlyList<DateRange> segments = periodType == GscPeriodType.Weekly
            ? GoogleDataSynchronizerBase.BuildWeeklySegmentsFull(today, _retentionWeeks)
            : GoogleDataSynchronizerBase.BuildMonthlySegmentsFull(today, _retentionMonths);

        // If the builder returns no segments, Min throws here, and SyncAsync's catch reports the
        // message.
        DateTime startDate = segments.Min(x => x.FromDate);
        DateTime endDate = segments.Max(x => x.ToDate);

        List<SyncCheckpoint> syncCheckpoints = await _syncCheckpointRepository.GetManyAsync(siteMapping.Id, startDate, endDate, ServiceType.GoogleSearchConsole, [periodType], cancellationToken);
        // Checkpoints become date ranges so the helper can work out which periods of this type in
        // the window are still uncovered.
        List<DateRange> missingDateRanges = DateTimeHelper.GetMissingDateRanges(syncCheckpoints.Select(x => new DateRange { FromDate = x.StartDate, ToDate = x.EndDate }), startDate, endDate, periodType);

        HashSet<DateRange> partiallyFailedRanges = [];

        List<DateRange> totallyFailedRanges = [];
        foreach (DateRange dateRange in missingDateRanges)
        {
            // Each range needs two fetches, page-keyword rows and page-only rows. A failed result
            // and a result with null data both count as failures.
            Result<List<SitePageKeywordAnalyticModel>> getPageKeywordDataResult = await _googleSearchAnalyticSiteService.GetPageKeywordsMetricsAsync(siteMapping, application, dateRange.FromDate, dateRange.ToDate, true, cancellationToken);
            bool failToGetPageKeywordData = getPageKeywordDataResult.IsFailure || getPageKeywordDataResult.Data == null;

            if (failToGetPageKeywordData)
            {
                errors.Add(getPageKeywordDataResult.Message);
                // Each failed fetch adds its own message, so one range can add two errors. The set
                // keeps the range only once.
                partiallyFailedRanges.Add(dateRange);
            }

            Result<List<SitePageKeywordAnalyticModel>> getPageDataResult = await _googleSearchAnalyticSiteService.GetPagesMetricsAsync(siteMapping, application, dateRange.FromDate, dateRange.ToDate, true, cancellationToken);
            bool failToGetPageData = getPageDataResult.IsFailure || getPageDataResult.Data == null;

            if (failToGetPageData)
            {
                errors.Add(getPageDataResult.Message);
                partiallyFailedRanges.Add(dateRange);
            }

            // Only when both fetches fail is the range dropped. It is then left out of SyncRanges,
            // and none of its stored rows are loaded or checkpointed.
            if (failToGetPageKeywordData && failToGetPageData)
            {
                totallyFailedRanges.Add(dateRange);
                continue;
            }

            // With one fetch failed, its null data is read as empty, so the successful fetch's
            // rows are still staged. Example: if the keyword fetch fails and the page fetch
            // returns 5 rows, those 5 rows are added and the range is marked partial.
            foreach (SitePageKeywordAnalyticModel endResult in (getPageKeywordDataResult.Data ?? []).Concat(getPageDataResult.Data ?? []))
            {
                // A row with an empty page or keyword is still added to metricsToSync, but the
                // empty value is kept out of the name sets.
                if (!string.IsNullOrEmpty(endResult.Page))
                {
                    pages.Add(endResult.Page);
                }

                if (!string.IsNullOrEmpty(endResult.Keyword))
                {
                    keywords.Add(endResult.Keyword);
                }
                
                metricsToSync.Add(PeriodicSitePageKeywordAnalyticModel.Create(endResult, dateRange.FromDate, dateRange.ToDate, periodType));
            }
        }

        PopulatePeriodicMetricsToSyncResult result = new()
        {
            RangeToKeepData = new DateRange { FromDate = startDate, ToDate = endDate },
            SyncRanges = missingDateRanges.Except(totallyFailedRanges).ToList(),
            PartiallyFailedRanges = partiallyFailedRanges,
            Errors = errors,
        };

        return result;
    }
}

/// <summary>
/// Holds what one period-type pass reports back to SyncAsync. RangeToKeepData is always set by
/// PopulatePeriodicMetricsToSyncAsync, and SyncRanges includes partially failed ranges but excludes
/// totally failed ones.
/// </summary>
public record PopulatePeriodicMetricsToSyncResult
{
    public DateRange RangeToKeepData { get; set; } = default!;
    public List<DateRange> SyncRanges { get; set; } = [];
    public HashSet<DateRange> PartiallyFailedRanges { get; set; } = [];
    public IEnumerable<string> Errors { get; set; } = [];
}
