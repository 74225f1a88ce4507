/*
 * Brings stored weekly and monthly page-view counts up to date for one site mapping, asking the
 * analytics service only for periods that have no sync checkpoint. SyncAsync calls
 * PopulatePeriodicPageViewsToSyncAsync once per period type, and both calls share one page set and
 * one record list. It then registers the pages, matches the records against stored rows in
 * ProcessPageViewsForSyncing, and writes the inserts and view-count updates. Afterwards it calls
 * the delete methods with each retention window and writes checkpoints only for periods that ended
 * at least the safety buffer ago, so recent periods are fetched again on the next run. Failures
 * are gathered as messages instead of being thrown.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    internal class PeriodicGoogleAnalyticsDataSynchronizer : GoogleAnalyticsDataSynchronizerBase, IGoogleAnalyticsDataSynchronizer
    {
        private IGoogleAnalyticsDataSiteService _googleAnalyticsDataSiteService;
        private IGscPageRepository _pageRepository;
        private IPeriodicGaPageViewsRepository _periodicPageViewsRepository;
        private ISyncCheckpointRepository _syncCheckpointRepository;

        /// <summary>
        /// These are the counts handed to the weekly and monthly segment builders. No period ending
        /// within _safetyBufferDays of today is ever checkpointed, so such periods are requested
        /// again on each run.
        /// </summary>
        private const int _retentionWeeks = 24;
        private const int _retentionMonths = 12;
        private const int _safetyBufferDays = 3;

        public PeriodicGoogleAnalyticsDataSynchronizer(IGoogleAnalyticsDataSiteService googleAnalyticsDataSiteService,
                                               IGscPageRepository pageRepository,
                                               IPeriodicGaPageViewsRepository periodicPageViewsRepository,
                                               ISyncCheckpointRepository syncCheckpointRepository)
        {
            _googleAnalyticsDataSiteService = googleAnalyticsDataSiteService;
            _pageRepository = pageRepository;
            _periodicPageViewsRepository = periodicPageViewsRepository;
            _syncCheckpointRepository = syncCheckpointRepository;
        }

        /// <summary>
        /// Returns the combined message text for siteName. Any exception raised inside the body is
        /// caught and its message added, and this code does not undo work already awaited before
        /// the exception, such as inserts.
        /// </summary>
        public async Task<string> SyncAsync(SiteMapping siteMapping, UnifiedApplication application, string siteName, CancellationToken cancellationToken)
        {
            List<string> errors = [];
            try
            {
                // Collect all pages for new insertions
                HashSet<string> pages = new(StringComparer.OrdinalIgnoreCase);

                // Buld periodic segments
                var today = DateTime.UtcNow.Date;

                List<PeriodicPageViews> pageViewsRecordsToSync = [];

                // Both calls append to the same pages set and record list, so after the monthly
                // call they hold weekly and monthly data together. A failed call adds nothing and
                // reports no missing ranges, but it still returns a retention range.
                var (rangeToKeepWeeklyData, missingWeeks, weekError) = await PopulatePeriodicPageViewsToSyncAsync(siteMapping, application, today,
                                                                                                     pages, GscPeriodType.Weekly, pageViewsRecordsToSync, cancellationToken);

                if (!string.IsNullOrWhiteSpace(weekError))
                {
                    errors.Add(weekError);
                }

                var (rangeToKeepMonthlyData, missingMonths, monthError) = await PopulatePeriodicPageViewsToSyncAsync(siteMapping, application, today,
                                                                                                        pages, GscPeriodType.Monthly, pageViewsRecordsToSync, cancellationToken);
                if (!string.IsNullOrWhiteSpace(monthError))
                {
                    errors.Add(monthError);
                }

                // This branch is also reached when both fetches failed, because a failed call
                // reports no missing ranges; the returned text then holds the fetch errors plus
                // this message. If only one type failed, the other type goes on alone.
                if (missingWeeks.Count == 0 && missingMonths.Count == 0)
                {
                    // there are no weeks or months to sync
                    errors.Add("No new period for data sync.");
                    return CombineMessages(errors, siteName, nameof(PeriodicGoogleAnalyticsDataSynchronizer));
                }

                // insert all pages which will work as a primary key here
                await _pageRepository.SyncAsync(siteMapping.Id, pages);

                // Get all existing pages
                List<GscPage> existingPages = await _pageRepository.GetManyAsync(siteMapping.Id, cancellationToken);

                // Get existing periodic page data for the given pages
                List<GaPageViewsPeriodic> existingWeeklyPageViews = await _periodicPageViewsRepository.GetManyAsync(siteMapping.Id, missingWeeks, GscPeriodType.Weekly, default, cancellationToken);
                List<GaPageViewsPeriodic> existingMonthlyPageViews = await _periodicPageViewsRepository.GetManyAsync(siteMapping.Id, missingMonths, GscPeriodType.Monthly, default, cancellationToken);

                // Stored weekly and monthly rows can share one list because the matching key
                // includes the period type.
                var (periodicPageViewsToInsert, periodicPageViewsToUpdate) = ProcessPageViewsForSyncing(siteMapping, existingPages,
                                                                                                    [.. existingWeeklyPageViews,
                                                                                                        .. existingMonthlyPageViews],
                                                                                                    pageViewsRecordsToSync);

                // for new data 
                if (periodicPageViewsToInsert.Count > 0)
                {
                    await _periodicPageViewsRepository.BulkInsertAsync(periodicPageViewsToInsert, false, cancellationToken);
                }

                // for old data
                if (periodicPageViewsToUpdate.Count > 0)
                {
                    // Only these columns are written. The entities are the stored rows whose Views
                    // differed, changed in place by ProcessPageViewsForSyncing.
                    await _periodicPageViewsRepository.BulkUpdateAsync(periodicPageViewsToUpdate,
                                                                                        [x => x.StartDate,
                                                                                        x => x.EndDate,
                                                                                        x => x.Views,
                                                                                        x => x.PeriodType], cancellationToken);
                }

                // Runs even when a period type failed or had nothing missing, each time with the
                // full span of its current segments as the window to keep.
                await _periodicPageViewsRepository.DeleteManyAsync(siteMapping.Id, rangeToKeepWeeklyData.FromDate, rangeToKeepWeeklyData.ToDate, GscPeriodType.Weekly, cancellationToken: cancellationToken);
                await _periodicPageViewsRepository.DeleteManyAsync(siteMapping.Id, rangeToKeepMonthlyData.FromDate, rangeToKeepMonthlyData.ToDate, GscPeriodType.Monthly, cancellationToken: cancellationToken);

                //Save checkpoints for future syncs
                var threeDaysAgo = today.AddDays(-_safetyBufferDays);

                var toSaveWeeklyCheckPointDay = rangeToKeepWeeklyData.ToDate < threeDaysAgo ? rangeToKeepWeeklyData.ToDate : threeDaysAgo;
                var toSaveMonthlyCheckPointDay = rangeToKeepMonthlyData.ToDate < threeDaysAgo ? rangeToKeepMonthlyData.ToDate : threeDaysAgo;

                // Only periods missing in this run, which means they were fetched successfully,
                // and ending on or before the cut-off get checkpoints. The query is lazy, so Any
                // enumerates it and the insert enumerates it again.
                var checkpoints = missingWeeks.Where(x => x.ToDate <= toSaveWeeklyCheckPointDay).Select(x => GoogleDataSynchronizerBase.MapSyncCheckpoint(siteMapping, x, GscPeriodType.Weekly, SiteMappings.ServiceType.GoogleAnalytics))
                                  .Concat(missingMonths.Where(x => x.ToDate <= toSaveMonthlyCheckPointDay)
                                  .Select(x => GoogleDataSynchronizerBase.MapSyncCheckpoint(siteMapping, x, GscPeriodType.Monthly, SiteMappings.ServiceType.GoogleAnalytics)));

                if (checkpoints.Any())
                {
                    await _syncCheckpointRepository.BulkInsertAsync(checkpoints, false, cancellationToken);
                }

                // The bounds run from the retention start to the same cut-off used when inserting
                // checkpoints above.
                await _syncCheckpointRepository.DeleteManyAsync(siteMapping.Id, rangeToKeepWeeklyData.FromDate, toSaveWeeklyCheckPointDay, SiteMappings.ServiceType.GoogleAnalytics, [GscPeriodType.Weekly], cancellationToken: cancellationToken);
                await _syncCheckpointRepository.DeleteManyAsync(siteMapping.Id, rangeToKeepMonthlyData.FromDate, toSaveMonthlyCheckPointDay, SiteMappings.ServiceType.GoogleAnalytics, [GscPeriodType.Monthly], cancellationToken: cancellationToken);
            }
            catch (Exception ex)
            {
                errors.Add(ex.Message);
            }

            return CombineMessages(errors, siteName, nameof(PeriodicGoogleAnalyticsDataSynchronizer));
        }

        /// <summary>
        /// Builds the retention segments for one period type, finds the ranges with no checkpoint,
        /// fetches them in one service call and appends the matching records and their pages to the
        /// shared collections. It always returns the retention span. The missing list is empty when
        /// nothing is missing or the fetch fails, and in the failure case Error carries the service
        /// message.
        /// </summary>
        private async Task<(DateRange RangeToKeepData, List<DateRange> MissingDateRanges, string Error)> PopulatePeriodicPageViewsToSyncAsync(SiteMapping siteMapping,
                                                                                                           UnifiedApplication application,
                                                                                                           DateTime today,
                                                                                                           HashSet<string> pages,
                                                                                                           GscPeriodType periodType,
                                                                                                           List<PeriodicPageViews> pageViewsRecordsToSync,
                                                                                                           CancellationToken cancellationToken = default)
        {
            // A value outside the enum has no segment builder, and any other non-weekly value takes the monthly branch
            // below.
            if (!Enum.IsDefined(periodType))
            {
                throw new NotSupportedException();
            }

            var segments = periodType == GscPeriodType.Weekly
                            ? GoogleDataSynchronizerBase.BuildWeeklySegmentsFull(today, _retentionWeeks)
                            : GoogleDataSynchronizerBase.BuildMonthlySegmentsFull(today, _retentionMonths);

            // This span, from the earliest segment start to the latest segment end, serves both as
            // the checkpoint query range and as the window to keep.
            var startDate = segments.Min(x => x.FromDate);
            var endDate = segments.Max(x => x.ToDate);

            // Check existing checkpoints for missing date ranges
            List<SyncCheckpoint> checkpoints = await _syncCheckpointRepository.GetManyAsync(siteMapping.Id, startDate, endDate, SiteMappings.ServiceType.GoogleAnalytics, [periodType], cancellationToken);

            var missingDateRanges = DateTimeHelper.GetMissingDateRanges([.. checkpoints.Select(x => new DateRange
            {
                FromDate = x.StartDate,
                ToDate = x.EndDate
            })], startDate, endDate, periodType);

            // The earliest start and latest end among the missing ranges define one request.
            // Periods already checkpointed between two gaps come back too and are dropped by the
            // filter below. Example: if only weeks 3 and 7 are missing, weeks 3 through 7 are
            // fetched and only 3 and 7 are kept.
            DateRange? from = missingDateRanges.Count > 0 ? missingDateRanges.OrderBy(x => x.FromDate).First() : null;
            DateRange? to = missingDateRanges.Count > 0 ? missingDateRanges.OrderByDescending(x => x.ToDate).First() : null;

            if (from == null || to == null)
            {
                // there are no missing periods
                return (new DateRange { FromDate = startDate, ToDate = endDate }, [], default);
            }

            var periodPageViewsResult = await _googleAnalyticsDataSiteService.GetPeriodicPageViewsAsync(siteMapping, application, from.Value.FromDate, to.Value.ToDate, periodType, cancellationToken);

            // A null Data counts as a failure. Returning no missing ranges means no rows and no
            // checkpoints are written for this period type.
            if (periodPageViewsResult.IsFailure || periodPageViewsResult.Data == null)
            {
                return (new DateRange { FromDate = startDate, ToDate = endDate }, [], periodPageViewsResult.Message);
            }

            // keep only the records that belong to a missing period
            pageViewsRecordsToSync.AddRange(periodPageViewsResult.Data.Where(x => missingDateRanges.Contains(new DateRange(x.StartDate, x.EndDate))));

            // This loop walks the whole shared list, so on the monthly call the weekly pages are
            // added again; the case-insensitive set ignores the repeats.
            foreach (var periodViews in pageViewsRecordsToSync)
            {
                pages.Add(periodViews.Page);
            }

            return (new DateRange { FromDate = startDate, ToDate = endDate }, missingDateRanges, default);
        }

        /// <summary>
        /// Splits incoming records into new rows and stored rows whose Views changed. A record
        /// whose page has no id in the lookup is skipped with no error.
        /// </summary>
        protected (List<GaPageViewsPeriodic> ToSync, List<GaPageViewsPeriodic> ToUpdate) ProcessPageViewsForSyncing(SiteMapping siteMapping,
                                                                              IEnumerable<GscPage> existingPages,
                                                                              IEnumerable<GaPageViewsPeriodic> existingPeriodicPageViews,
                                                                              IEnumerable<PeriodicPageViews> recordsToSync)
        {
            List<GaPageViewsPeriodic> pageViewsToSync = [];
            List<GaPageViewsPeriodic> pageViewsToUpdate = [];

            var lookup = CreatePageIdLookup(existingPages);

            // The key uses only the date parts and the int period type stored on the entity, so a
            // difference in time of day does not break a match. If stored rows share a key, TryAdd
            // keeps the first one.
            Dictionary<(Guid PageId, DateTime StartDate, DateTime EndDate, int PeriodType), GaPageViewsPeriodic> existingLookup = [];
            foreach (var pv in existingPeriodicPageViews)
            {
                existingLookup.TryAdd((pv.GscPageId, pv.StartDate.Date, pv.EndDate.Date, pv.PeriodType), pv);
            }

            foreach (PeriodicPageViews records in recordsToSync)
            {
                if (lookup.TryGetValue(records.Page, out Guid id))
                {
                    existingLookup.TryGetValue((id, records.StartDate.Date, records.EndDate.Date, (int)records.PeriodType), out var existing);

                    if (existing == null)
                    {
                        // New rows copy StartDate and EndDate with any time part, while matching
                        // uses only the date.
                        existing = new GaPageViewsPeriodic
                        {
                            Id = Guid.NewGuid(),
                            GscPageId = id,
                            StartDate = records.StartDate,
                            EndDate = records.EndDate,
                            Views = records.Views,
                            PeriodType = (int)records.PeriodType,
                        };
                        pageViewsToSync.Add(existing);
                    }
                    else if (existing.Views != records.Views) // avoids unnecessary writes
                    {
                        // The stored row itself is changed, so the bulk update writes the new
                        // count. A record with an unchanged count goes into neither list.
                        existing.Views = records.Views;
                        pageViewsToUpdate.Add(existing);
                    }
                }
            }

            return (pageViewsToSync, pageViewsToUpdate);
        }
    }
}
