/*
 * Builds Google Analytics Data API reports about one page's content and turns their rows into
 * result objects for the assistant. The public Get methods build a cache key from the request and
 * pass a report delegate to ExecuteCachedReportAsync, which supplies the BetaAnalyticsDataClient.
 * The private Run methods build the request, call the API and read metric columns by name.
 * Overview and trend each run one report. Top events and event breakdown run a pivot report and a
 * totals report at the same time, over the same filter and date ranges, and merge the quotas of
 * both.
 */
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
    {
        /// <summary>
        /// Ranks the events recorded on one page, with a current count and optionally a previous
        /// count per event, plus overall totals. The pivot report supplies the per-event rows. A
        /// separate report with no dimensions supplies the totals, one row per date range. Both
        /// reports share one filter and one set of date ranges, so the totals cover the same events
        /// as the per-event rows.
        /// </summary>
        private static async Task<GetPageTopEventsApiResults> RunPageTopEventsPivotAsync(GetPageTopEventsComparisonApiRequest request,
                                                                                          BetaAnalyticsDataClient client,
                                                                                          CancellationToken cancellationToken)
        {
            // Materialised once, because the list is searched three times and passed to both
            // requests.
            var dateRanges = request.DateRanges.ToList();
            // The range named "current" is matched case-insensitively. If no range has that name,
            // the last range is used instead. If the list is empty, Last throws
            // InvalidOperationException before any request is sent.
            var currentDateRange = dateRanges.FirstOrDefault(range => string.Equals(range.Name, "current", StringComparison.OrdinalIgnoreCase))
                                   ?? dateRanges.Last();
            // May be null. In that case no previous counts or previous total are filled in below.
            var previousDateRange = dateRanges.FirstOrDefault(range => string.Equals(range.Name, "previous", StringComparison.OrdinalIgnoreCase));

            // A null host name becomes an empty string for the filter. The pivot dimensions below
            // still receive the raw value.
            var filter = CreatePageContentFilter(request.DataStreamId, request.CountryId, request.PagePath, request.HostName ?? string.Empty);
            // In key-event mode, both the filter and the pivot dimensions gain isKeyEvent, so only
            // events flagged as key events are counted.
            if (request.OnlyKeyEvent)
            {
                var keyEventFilter = CreateStringDimensionFilter("isKeyEvent",
                                                                 "true",
                                                                 false);
                // The page filter and the key-event condition are combined into one expression
                // that both reports share.
                filter = CombineDimensionFilters(filter, keyEventFilter);
            }

            // Both metrics are always requested. The mapping below reads eventCount and keyEvents
            // for the current period whatever the mode.
            var metricNames = new[]
            {
                "eventCount",
                "keyEvents"
            };
            // The metric that ranks the pivot and fills the previous count and the totals. For
            // example, with OnlyKeyEvent set, PreviousCount and TotalCount are key-event numbers,
            // not raw event counts.
            var sortMetric = request.OnlyKeyEvent
                ? "keyEvents"
                : "eventCount";
            // The extra dimensions passed to the pivot builder are based on the country and host
            // name, and isKeyEvent is added when key-event mode is on.
            var pivotDimensions = CreatePageContentFilterDimensions(request.CountryId, request.HostName).ToList();
            if (request.OnlyKeyEvent)
            {
                pivotDimensions.Add("isKeyEvent");
            }

            // eventName is the only row dimension. The current range name and sortMetric are
            // passed so the builder can rank by the current period. Limit caps the number of
            // events returned.
            var pivotRequest = CreatePageContentEventPivotRequest(request.PropertyId,
                                                                  ["eventName"],
                                                                  pivotDimensions,
                                                                  metricNames,
                                                                  filter,
                                                                  dateRanges,
                                                                  currentDateRange.Name,
                                                                  request.Limit,
                                                                  sortMetric);
            // No dimensions are requested, so each row of this report is one date range,
            // identified by name, with the summed metrics.
            var totalRequest = CreateReportRequest(request.PropertyId,
                                                   [],
                                                   metricNames.Select(static name => new Metric
                                                   {
                                                       Name = name
                                                   }),
                                                   filter,
                                                   dateRanges);

            // Only the pivot call goes through GoogleAnalyticsPropertyThrottle, which is keyed by
            // the property name. The totals call uses the RunReportAsync helper.
            var pivotTask = GoogleAnalyticsPropertyThrottle.RunAsync(pivotRequest.Property, token => client.RunPivotReportAsync(pivotRequest, token), cancellationToken);
            var totalTask = RunReportAsync(client, totalRequest, cancellationToken);
            // Both requests are started before either is awaited, so they run at the same time. If
            // either call fails, WhenAll rethrows and no result is built. Awaiting the finished
            // tasks afterwards only reads their values.
            await Task.WhenAll([pivotTask, totalTask]);

            var pivotReport = await pivotTask;
            var totalReport = await totalTask;
            // Pivot responses are indexed here, because CreateMetricIndexes is used only with
            // standard report responses. The case-insensitive comparer matches the lookups by name
            // below.
            var pivotMetricIndexes = pivotReport.MetricHeaders.Select((header, index) => (header.Name, index))
                                                .ToDictionary(static pair => pair.Name, static pair => pair.index, StringComparer.OrdinalIgnoreCase);
            var totalMetricIndexes = CreateMetricIndexes(totalReport);
            // The comparer is ordinal, so event names that differ only in letter case become
            // separate items.
            var items = new Dictionary<string, PageTopEventApiItem>(StringComparer.Ordinal);

            // Each row carries eventName at position 0 and the date range name at position 1.
            // Shorter rows, or rows without both metrics, are skipped.
            foreach (var row in pivotReport.Rows.Where(row => row.DimensionValues.Count >= 2 && row.MetricValues.Count >= metricNames.Length))
            {
                var eventName = row.DimensionValues[0].Value;
                // An event appears once per date range, so the first row for a name creates the
                // item and later rows add to it.
                if (!items.TryGetValue(eventName, out var item))
                {
                    item = new PageTopEventApiItem
                    {
                        EventName = eventName
                    };
                    items.Add(eventName, item);
                }

                // For the current range, the event count is stored both as an int and as a long
                // from the same value. keyEvents is always read, even when ranking by eventCount.
                if (string.Equals(row.DimensionValues[1].Value, currentDateRange.Name, StringComparison.OrdinalIgnoreCase))
                {
                    item.EventCount = ParseIntMetric(row.MetricValues[pivotMetricIndexes["eventCount"]].Value);
                    item.EventCountValue = ParseLongMetric(row.MetricValues[pivotMetricIndexes["eventCount"]].Value);
                    item.KeyEvents = ParseLongMetric(row.MetricValues[pivotMetricIndexes["keyEvents"]].Value);
                }
                else if (previousDateRange is not null
                         && string.Equals(row.DimensionValues[1].Value, previousDateRange.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // For the previous range, only the sort metric is kept. For example, in
                    // key-event mode an event with 7 key events last period gets PreviousCount 7,
                    // whatever its raw event count was.
                    item.PreviousCount = ParseLongMetric(row.MetricValues[pivotMetricIndexes[sortMetric]].Value);
                }
            }

            // Maps each date range name to its total for the sort metric. ToDictionary throws if
            // two rows share a range name under a case-insensitive comparison.
            var totalMetricMap = totalReport.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > totalMetricIndexes[sortMetric])
                                           .ToDictionary(static row => row.DimensionValues[0].Value,
                                                         row => ParseLongMetric(row.MetricValues[totalMetricIndexes[sortMetric]].Value),
                                                         StringComparer.OrdinalIgnoreCase);

            // TotalCount falls back to 0 when no total row exists for the current range.
            // PreviousTotalCount stays null when there is no previous range or no row for it.
            // Items with a current count of zero are dropped, so events seen only in the previous
            // period do not appear.
            return new GetPageTopEventsApiResults
            {
                PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(ToPropertyQuota(pivotReport.PropertyQuota), ToPropertyQuota(totalReport.PropertyQuota)),
                CountMetric = sortMetric,
                TotalCount = totalMetricMap.GetValueOrDefault(currentDateRange.Name),
                PreviousTotalCount = previousDateRange is not null && totalMetricMap.TryGetValue(previousDateRange.Name, out var previousTotalCount) ? previousTotalCount : null,
                Items = items.Values.Where(static item => item.EventCountValue > 0).ToList()
            };
        }

        /// <summary>
        /// The report delegate is passed along without being run. ExecuteCachedReportAsync decides
        /// whether to call it and with which client. The cache key is built from the request here,
        /// before any report runs.
        /// </summary>
        public Task<Result<GetPageContentOverviewApiResults>> GetPageContentOverviewAsync(GetPageContentOverviewApiRequest request,
                                                                                          CancellationToken cancellationToken = default)
        {
            return ExecutePageContentReportAsync<GetPageContentOverviewApiRequest, GetPageContentOverviewApiResults>(request,
                                                                                                              _cacheKeyHelper.CreatePageContentOverviewCacheKey(request),
                                                                                                              (client, token) => RunPageContentOverviewAsync(request, client, token),
                                                                                                              cancellationToken);
        }

        /// <summary>
        /// Follows the same flow as the overview, with a separate cache key and the daily trend
        /// report.
        /// </summary>
        public Task<Result<GetPageContentTrendApiResults>> GetPageContentTrendAsync(GetPageContentTrendApiRequest request,
                                                                                     CancellationToken cancellationToken = default)
        {
            return ExecutePageContentReportAsync<GetPageContentTrendApiRequest, GetPageContentTrendApiResults>(request,
                                                                                                       _cacheKeyHelper.CreatePageContentTrendCacheKey(request),
                                                                                                       (client, token) => RunPageContentTrendAsync(request, client, token),
                                                                                                       cancellationToken);
        }

        /// <summary>
        /// Checks the request before it reaches the cache or the API, unlike the overview and trend
        /// paths.
        /// </summary>
        public Task<Result<GetPageContentEventBreakdownApiResults>> GetPageContentEventBreakdownAsync(GetPageContentEventBreakdownApiRequest request,
                                                                                                       CancellationToken cancellationToken = default)
        {
            // The ranges are materialised and written back into the request. This is done before
            // the cache key is built and the delegate runs, so Any and Count below, and everything
            // after, see the same list.
            request.DateRanges = request.DateRanges.ToList();
            // Rejects an empty page path, no date ranges, no requested dimensions, or a limit that
            // is not positive or exceeds 100000 divided by the number of ranges, using integer
            // division. For example, with two ranges the largest allowed limit is 50000. The
            // empty-range check comes first, and || short-circuits, so the division never runs
            // with zero ranges.
            if (string.IsNullOrWhiteSpace(request.PagePath)
                || !request.DateRanges.Any()
                || request.Dimensions.Length == 0
                || request.Limit <= 0
                || request.Limit > GoogleAnalyticsConstants.ReportLimits.MaxPivotCellsPerRequest / request.DateRanges.Count())
            {
                // Invalid input returns a completed failed result with the localised page-insights
                // message. Nothing is cached or requested.
                return Task.FromResult(Result<GetPageContentEventBreakdownApiResults>.Failure(_localizationService.Translate(static () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights)));
            }

            var cacheKey = _cacheKeyHelper.CreatePageContentEventBreakdownCacheKey(request);
            // Uses the same failure message and one-day expiry as ExecutePageContentReportAsync,
            // but calls ExecuteCachedReportAsync directly with the breakdown request type.
            return ExecuteCachedReportAsync(request,
                                            cacheKey,
                                            (client, token) => RunPageContentEventBreakdownAsync(request, client, token),
                                            static () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights,
                                            cancellationToken,
                                            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.PageInsightsCacheDurationSeconds);
        }

        /// <summary>
        /// Shared wrapper for the overview and trend reports. It fixes the failure message to the
        /// page-insights text and the cache lifetime to 60*60*24 = 86400 seconds. The constraints
        /// tie the request to a property-level request type and the result to the data results base
        /// type.
        /// </summary>
        private Task<Result<TResult>> ExecutePageContentReportAsync<TRequest, TResult>(TRequest request,
                                                                                       string cacheKey,
                                                                                       Func<BetaAnalyticsDataClient, CancellationToken, Task<TResult>> runReport,
                                                                                       CancellationToken cancellationToken)
            where TRequest : GetGoogleAnalyticsPropertyApiRequest
            where TResult : GoogleAnalyticsDataApiResults
        {
            return ExecuteCachedReportAsync(request,
                                            cacheKey,
                                            runReport,
                                            static () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights,
                                            cancellationToken,
                                            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.PageInsightsCacheDurationSeconds);
        }

        /// <summary>
        /// Fetches one set of page totals per date range for the page filter. Counts are parsed as
        /// long values, and duration and the two rates as decimal values.
        /// </summary>
        private static async Task<GetPageContentOverviewApiResults> RunPageContentOverviewAsync(GetPageContentOverviewApiRequest request,
                                                                                               BetaAnalyticsDataClient client,
                                                                                               CancellationToken cancellationToken)
        {
            var gaRequest = CreateReportRequest(request.PropertyId,
                                                [],
                                                [
                                                    new Metric
                                                    {
                                                        Name = "screenPageViews"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "userEngagementDuration"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "activeUsers"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "sessions"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "engagedSessions"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "keyEvents"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "engagementRate"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "bounceRate"
                                                    }
                                                ],
                                                CreatePageContentFilter(request),
                                                request.DateRanges);
            // The Total aggregation is requested, but only response.Rows are read below.
            gaRequest.MetricAggregations.Add(MetricAggregation.Total);
            // With no dimensions there is one row per date range, so a limit of 2 keeps at most
            // two range rows, such as current and previous.
            gaRequest.Limit = 2;

            var response = await RunReportAsync(client, gaRequest, cancellationToken);
            // Maps metric names to column positions. The name lookups below depend on this mapping
            // and not on the order of the list above.
            var metricIndexes = CreateMetricIndexes(response);

            // Position 0 is the date range name, because no other dimension was requested. Rows
            // with fewer metric values than indexed metrics are skipped, so every lookup below
            // stays in range.
            return new GetPageContentOverviewApiResults
            {
                PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                Items = response.Rows
          .Where(row => row.DimensionValues.Count > 0
                      && row.MetricValues.Count >= metricIndexes.Count)
          .Select(row => new GetPageContentOverviewApiItem
          {
              DateRangeName = row.DimensionValues[0].Value,
              Views = ParseLongMetric(row.MetricValues[metricIndexes["screenPageViews"]].Value),
              EngagementDurationSeconds = ParseDecimalMetric(row.MetricValues[metricIndexes["userEngagementDuration"]].Value),
              ActiveUsers = ParseLongMetric(row.MetricValues[metricIndexes["activeUsers"]].Value),
              Sessions = ParseLongMetric(row.MetricValues[metricIndexes["sessions"]].Value),
              EngagedSessions = ParseLongMetric(row.MetricValues[metricIndexes["engagedSessions"]].Value),
              KeyEvents = ParseLongMetric(row.MetricValues[metricIndexes["keyEvents"]].Value),
              EngagementRate = ParseDecimalMetric(row.MetricValues[metricIndexes["engagementRate"]].Value),
              BounceRate = ParseDecimalMetric(row.MetricValues[metricIndexes["bounceRate"]].Value)
          })
          .ToList()
            };
        }

        /// <summary>
        /// Fetches one row per day and date range for the same page filter, with six count and
        /// duration metrics.
        /// </summary>
        private static async Task<GetPageContentTrendApiResults> RunPageContentTrendAsync(GetPageContentTrendApiRequest request,
                                                                                          BetaAnalyticsDataClient client,
                                                                                          CancellationToken cancellationToken)
        {
            var gaRequest = CreateReportRequest(request.PropertyId,
                                                ["date"],
                                                [
                                                    new Metric
                                                    {
                                                        Name = "screenPageViews"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "userEngagementDuration"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "activeUsers"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "sessions"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "engagedSessions"
                                                    },
                                                    new Metric
                                                    {
                                                        Name = "keyEvents"
                                                    }
                                                ],
                                                CreatePageContentFilter(request),
                                                request.DateRanges);
            // The high row limit allows every day of every range to be returned in one call.
            gaRequest.Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows;
            // The date values are sorted as numbers in ascending order, so the items come out
            // oldest first, with rows from different ranges interleaved by day.
            gaRequest.OrderBys.Add(CreateNumericDimensionOrderBy("date",
                                                                 desc: false));

            var response = await RunReportAsync(client, gaRequest, cancellationToken);
            var metricIndexes = CreateMetricIndexes(response);

            // Each row carries the day at position 0 and the date range name at position 1. The
            // day is kept as the raw dimension string.
            return new GetPageContentTrendApiResults
            {
                PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                Items = response.Rows
          .Where(row => row.DimensionValues.Count >= 2
                      && row.MetricValues.Count >= metricIndexes.Count)
          .Select(row => new GetPageContentTrendApiItem
          {
              DateRangeName = row.DimensionValues[1].Value,
              Date = row.DimensionValues[0].Value,
              Views = ParseLongMetric(row.MetricValues[metricIndexes["screenPageViews"]].Value),
              EngagementDurationSeconds = ParseDecimalMetric(row.MetricValues[metricIndexes["userEngagementDuration"]].Value),
              ActiveUsers = ParseLongMetric(row.MetricValues[metricIndexes["activeUsers"]].Value),
              Sessions = ParseLongMetric(row.MetricValues[metricIndexes["sessions"]].Value),
              EngagedSessions = ParseLongMetric(row.MetricValues[metricIndexes["engagedSessions"]].Value),
              KeyEvents = ParseLongMetric(row.MetricValues[metricIndexes["keyEvents"]].Value)
          })
          .ToList()
            };
        }

        /// <summary>
        /// Counts events for each value of one or two requested dimensions, with current and
        /// previous counts and overall totals. The pivot report ranks the values by event count in
        /// the current period. A dimensionless report gives the totals per date range.
        /// </summary>
        private static async Task<GetPageContentEventBreakdownApiResults> RunPageContentEventBreakdownAsync(GetPageContentEventBreakdownApiRequest request,
                                                                                                          BetaAnalyticsDataClient client,
                                                                                                          CancellationToken cancellationToken)
        {
            var dateRanges = request.DateRanges.ToList();
            // Uses the same range choice as the top-events method. The public method has already
            // rejected an empty list, so Last always has an element here.
            var currentDateRange = dateRanges.FirstOrDefault(dateRange => string.Equals(dateRange.Name, "current", StringComparison.OrdinalIgnoreCase))
                                   ?? dateRanges.Last();
            var previousDateRange = dateRanges.FirstOrDefault(dateRange => string.Equals(dateRange.Name, "previous", StringComparison.OrdinalIgnoreCase));
            var filter = CreatePageContentEventBreakdownFilter(request);

            // The extra pivot dimensions always include eventName, and outbound is added when only
            // outbound events are requested.
            var pivotDimensions = CreatePageContentFilterDimensions(request.CountryId, request.HostName).ToList();
            pivotDimensions.Add("eventName");
            if (request.OutboundOnly)
            {
                pivotDimensions.Add("outbound");
            }

            // The requested dimensions become the row dimensions. eventCount is both the only
            // metric and the sort metric, ranked for the current range. Limit is the value already
            // checked against the number of ranges.
            var pivotRequest = CreatePageContentEventPivotRequest(request.PropertyId,
                                                                  request.Dimensions,
                                                                  pivotDimensions,
                                                                  ["eventCount"],
                                                                  filter,
                                                                  dateRanges,
                                                                  currentDateRange.Name,
                                                                  request.Limit,
                                                                  "eventCount");
            var totalRequest = CreateReportRequest(request.PropertyId,
                                                   [],
                                                   [
                                                       new Metric
                                                       {
                                                           Name = "eventCount"
                                                       }
                                                   ],
                                                   filter,
                                                   dateRanges);

            // Runs the pivot and totals requests at the same time, in the same way as in the
            // top-events method. Only the pivot call passes through the property throttle.
            var pivotTask = GoogleAnalyticsPropertyThrottle.RunAsync(pivotRequest.Property, token => client.RunPivotReportAsync(pivotRequest, token), cancellationToken);
            var totalTask = RunReportAsync(client, totalRequest, cancellationToken);
            await Task.WhenAll([pivotTask, totalTask]);

            var pivotReport = await pivotTask;
            var totalReport = await totalTask;
            // Items are keyed by the first dimension value and, when two or more dimensions were
            // requested, the second. With one dimension, the secondary part of the key is null.
            var pivotItems = new Dictionary<(string Value, string? SecondaryValue), PageGa4EventBreakdownApiItem>();

            // A row must carry every requested dimension plus the date range name, and at least
            // one metric value. Shorter rows are skipped.
            foreach (var row in pivotReport.Rows.Where(row => row.DimensionValues.Count > request.Dimensions.Length && row.MetricValues.Count > 0))
            {
                var value = row.DimensionValues[0].Value;
                // Only the first two requested dimensions become part of the item key.
                string? secondaryValue = request.Dimensions.Length > 1 ? row.DimensionValues[1].Value : null;
                var key = (value, secondaryValue);
                if (!pivotItems.TryGetValue(key, out var item))
                {
                    item = new PageGa4EventBreakdownApiItem
                    {
                        Value = value,
                        SecondaryValue = secondaryValue
                    };
                    pivotItems.Add(key, item);
                }

                // The date range name follows the requested dimensions. For example, with two
                // dimensions it is at position 2, and with one dimension it is at position 1.
                var dateRangeName = row.DimensionValues[request.Dimensions.Length].Value;
                if (string.Equals(dateRangeName,
                                  currentDateRange.Name,
                                  StringComparison.OrdinalIgnoreCase))
                {
                    // The single metric is eventCount, so position 0 is read for both periods.
                    item.Count = ParseLongMetric(row.MetricValues[0].Value);
                }
                else if (previousDateRange is not null
                         && string.Equals(dateRangeName, previousDateRange.Name, StringComparison.OrdinalIgnoreCase))
                {
                    item.PreviousCount = ParseLongMetric(row.MetricValues[0].Value);
                }
            }

            // Maps each date range name to its total event count. Duplicate range names under a
            // case-insensitive comparison make ToDictionary throw.
            var totalMetricMap = totalReport.Rows.Where(static row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                                      .ToDictionary(static row => row.DimensionValues[0].Value,
                                                         row => ParseLongMetric(row.MetricValues[0].Value),
                                                         StringComparer.OrdinalIgnoreCase);

            // TotalCount defaults to 0 and PreviousTotalCount to null when rows are missing.
            // Values with no current-period events are dropped from Items, even if they have a
            // previous count.
            return new GetPageContentEventBreakdownApiResults
            {
                PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(ToPropertyQuota(pivotReport.PropertyQuota), ToPropertyQuota(totalReport.PropertyQuota)),
                TotalCount = totalMetricMap.GetValueOrDefault(currentDateRange.Name),
                PreviousTotalCount = previousDateRange is not null && totalMetricMap.TryGetValue(previousDateRange.Name, out var previousTotalCount) ? previousTotalCount : null,
                Items = pivotItems.Values.Where(static item => item.Count > 0).ToList()
            };
        }
    }
}
