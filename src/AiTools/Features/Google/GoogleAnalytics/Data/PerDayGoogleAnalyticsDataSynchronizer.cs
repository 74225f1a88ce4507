/*
 * Brings one site's daily page views up to the present by finding which of the last 60 UTC days
 * have no sync checkpoint, fetching views for the span those days cover and keeping only records
 * for the missing days. Before any views are matched, every fetched page path is registered so
 * that each record can be resolved to a stored page id. ProcessPageViewsForSyncing sorts the
 * fetched records into new rows and changed rows, which are then bulk inserted or updated.
 * Checkpoints are written only for days older than the safety buffer, so the most recent days are
 * fetched again on each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    internal class PerDayGoogleAnalyticsDataSynchronizer : GoogleAnalyticsDataSynchronizerBase, IGoogleAnalyticsDataSynchronizer
    {
        private IGoogleAnalyticsDataSiteService _googleAnalyticsDataSiteService;
        private IGscPageRepository _pageRepository;
        private ISyncCheckpointRepository _syncCheckpointRepository;
        private IGaPageViewsRepository _pageViewsRepository;

        /// <summary>
        /// Size of the look-back window: with today as day D, the window starts at D-60.
        /// </summary>
        const int _retentionDays = 60;
        /// <summary>
        /// Days newer than today minus this value never get a checkpoint, so their figures are
        /// fetched again on later runs.
        /// </summary>
        const int _safetyBufferDays = 3;

        public PerDayGoogleAnalyticsDataSynchronizer(
		IGoogleAnalyticsDataSiteService googleAnalyticsDataSiteService, IGscPageRepository pageRepository, ISyncCheckpointRepository syncCheckpointRepository, IGaPageViewsRepository pageViewsRepository)
        {
            _googleAnalyticsDataSiteService = googleAnalyticsDataSiteService;
            _pageRepository = pageRepository;
            _syncCheckpointRepository = syncCheckpointRepository;
            _pageViewsRepository = pageViewsRepository;
        }

	public async Task<string> SyncAsync(SiteMapping siteMapping, UnifiedApplication application, string siteName, CancellationToken cancellationToken)
	{
	    var messages = new List<string>();

	    try
	    {
	        // Taking the UTC date at midnight keeps every window bound and checkpoint on whole
	        // days.
	        var today = DateTime.UtcNow.Date;
	        var dailyFromDate = today.AddDays(-_retentionDays);
	        // Paths that differ only in letter case collapse into one entry before they are
	        // registered.
	        var pages = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		var checkpoints = await _syncCheckpointRepository.GetManyAsync(siteMapping.Id, dailyFromDate, today, ServiceType.GoogleAnalytics, [GscPeriodType.Daily], cancellationToken);

	        // A day counts as missing when no checkpoint in the window starts on it.
	        var missingDates = DateTimeHelper.GetMissingDays(checkpoints.Select(x => x.StartDate), dailyFromDate, today);
	        // The fetch covers everything from the earliest to the latest missing day. If D-40 and
	        // D-10 are missing, all 31 days are requested, and the days already synced in between
	        // are dropped by the filter below.
	        DateTime? from = missingDates.Count > 0 
	            ? missingDates.Min() 
	            : null;
	        DateTime? to = missingDates.Count > 0 
	            ? missingDates.Max() 
	            : null;

	        if (!from.HasValue || !to.HasValue)
	        {
	            // With no missing day, the service is not called and nothing is written.
	            return "No new date for data sync";
	        }

	        var getPageViewsResult = await _googleAnalyticsDataSiteService.GetPageViewsAsync(siteMapping, application, from.Value, to.Value, cancellationToken);

	        if (getPageViewsResult.IsFailure || getPageViewsResult.Data == null)
	        {
	            // A failed or empty result ends the run before any page, view or checkpoint is
	            // stored.
	            return CombineMessages([getPageViewsResult.Message], siteName, nameof(PerDayGoogleAnalyticsDataSynchronizer));
	        }

	        foreach (var pageViewRecord in getPageViewsResult.Data)
	        {
	            pages.Add(pageViewRecord.Page);
	        }

	        // Pages are registered before they are read back, so paths first seen in this fetch
	        // get ids that the matching step can use.
	        await _pageRepository.SyncAsync(siteMapping.Id, pages);

	        var existingPages = await _pageRepository.GetManyAsync(siteMapping.Id, cancellationToken);

		// Stored views are loaded only for the missing days, which are the same days the fetched
		// records are filtered to.
		var existingPageViews = await _pageViewsRepository.GetManyAsync(siteMapping.Id, missingDates, null, cancellationToken);

	        var (pageViewRecordsToCreate, pageViewRecordsToUpdate) = ProcessPageViewsForSyncing(
		    siteMapping, 
	            existingPages,
	            existingPageViews,
	            getPageViewsResult.Data.Where(x => missingDates.Contains(x.Date)));

	        if (pageViewRecordsToCreate.Count > 0)
	        {
	            await _pageViewsRepository.BulkInsertAsync(pageViewRecordsToCreate, false, cancellationToken);
	        }

	        if (pageViewRecordsToUpdate.Count > 0)
	        {
	            await _pageViewsRepository.BulkUpdateAsync(
	                pageViewRecordsToUpdate, 
	                [x => x.Date, 
	                x => x.Views], 
	                cancellationToken);
	        }

		await _pageViewsRepository.DeleteManyAsync(siteMapping.Id, dailyFromDate, today, cancellationToken);

	        // With today D, this is D-3. Missing days D-2 to D get their views stored but stay
	        // missing.
	        var toSaveCheckPointDay = today.AddDays(-_safetyBufferDays);

	        // If D-5 and D-2 are missing, only D-5 gets a checkpoint.
	        var checkpointsToCreate = missingDates
	            .Where(x => x <= toSaveCheckPointDay)
	            .Select(x => new SyncCheckpoint
	            {
	                StartDate = x.Date,
	                EndDate = x.Date,
	                PeriodType = (int)GscPeriodType.Daily,
	                ServiceType = (int)ServiceType.GoogleAnalytics,
	                SiteMappingId = siteMapping.Id,
	            });

	        if (checkpointsToCreate.Any())
	        {
	            await _syncCheckpointRepository.BulkInsertAsync(checkpointsToCreate, false, cancellationToken);
	        }

		await _syncCheckpointRepository.DeleteManyAsync(siteMapping.Id, dailyFromDate, toSaveCheckPointDay, ServiceType.GoogleAnalytics, [GscPeriodType.Daily], cancellationToken);
	    }
	    catch (Exception ex)
	    {
	        // Any exception ends the run. Writes finished before it stay in place, and its message
	        // is reported.
	        messages.Add(ex.Message);
	    }

	    return CombineMessages(messages, siteName, nameof(PerDayGoogleAnalyticsDataSynchronizer));
	}

	/// <summary>
	/// Matches each fetched record to a stored view by page id and day. Stored rows whose count has
	/// changed are modified in place and returned for update, and unmatched records become new
	/// rows.
	/// </summary>
	protected (List<GaPageViews> PageViewRecordsToCreate, List<GaPageViews> UpdatedFetchedData) ProcessPageViewsForSyncing(
            SiteMapping siteMapping,
            IEnumerable<GscPage> existingPages,
            IEnumerable<GaPageViews> existingPageViews,
            IEnumerable<PageViews> pageViewsRecordsToSync)
        {
            var pageViewRecordsToCreate = new List<GaPageViews>();
            var updatedFetchedData = new List<GaPageViews>();

            var pageIdLookup = CreatePageIdLookup(existingPages);

            var existingPageViewsLookup = new Dictionary<(Guid PageId, DateTime Date), GaPageViews>();

            foreach (var view in existingPageViews)
            {
                // Time of day is dropped so keys compare by day, and on a duplicate key TryAdd
                // keeps the first view.
                existingPageViewsLookup.TryAdd((view.GscPageId, view.Date.Date), view);
            }

            foreach (var pageViewRecord in pageViewsRecordsToSync)
            {
                // A record whose path has no stored page id is skipped without being reported.
                if (!pageIdLookup.TryGetValue(pageViewRecord.Page, out var pageId))
                {
                    continue;
                }

                existingPageViewsLookup.TryGetValue((pageId, pageViewRecord.Date.Date), out var existingPageViewEntry);

                if (existingPageViewEntry == null)
                {
                    existingPageViewEntry = new GaPageViews
                    {
                        Id = Guid.NewGuid(),
                        GscPageId = pageId,
                        Date = pageViewRecord.Date,
                        Views = pageViewRecord.Views
                    };

                    pageViewRecordsToCreate.Add(existingPageViewEntry);
                }
                else if (existingPageViewEntry.Views != pageViewRecord.Views)
                {
                    // The tracked entry is changed in place, and only entries whose count actually
                    // differs are sent for update.
                    existingPageViewEntry.Views = pageViewRecord.Views;
                    updatedFetchedData.Add(existingPageViewEntry);
                }
            }

            return (pageViewRecordsToCreate, updatedFetchedData);
        }
    }
}
