/*
 * Builds social-traffic reports from the analytics data API: an overview per date range, a trend
 * per period, and breakdowns by source, campaign, landing page and device. Each method builds a
 * RunReportRequest with the same social-traffic dimension filter for the data stream and country,
 * runs it through RunReportAsync, and maps the rows into result items with the quota and currency
 * code. Metric values are read by position, so each mapping assumes the response keeps the order
 * of the requested metrics. When session-weighted metrics are asked for, sessions is added to the
 * report so the values can later be combined per source. The per-source trend is the only cached
 * report: it checks the cache, takes a per-key lock, checks again, and only then queries and
 * stores the result.
 */
using System.Threading.Channels;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Google.Analytics.Data.V1Beta;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using DateRange = Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.DateRange;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Returns totals for each requested date range, with no grouping dimension.
    /// </summary>
    private static async Task<GetSocialTrafficOverviewApiResults> GetSocialTrafficOverviewAsync(
        GetSocialTrafficOverviewApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // Only metrics and date ranges are requested, so any dimension value in a row comes from
        // the date ranges rather than from a grouping.
        var report = await RunReportAsync(client, new RunReportRequest {
            Property = ToProperty(request.PropertyId),
            DimensionFilter = CreateSocialTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRanges },
            Metrics = { CreateTrafficPerformanceMetrics() }
        }, cancellationToken);

        return new GetSocialTrafficOverviewApiResults {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Items = report.Rows
                .Where(row => row.DimensionValues.Count > 0)
                .Select(row => {
                    // Rows without a dimension value are dropped by the filter above, so index 0
                    // always exists here and names the row's date range.
                    var item = new SocialTrafficOverviewApiItem { DateRangeName = row.DimensionValues[0].Value };
                    PopulateMetrics(item, row, report.MetricHeaders);
                    return item;
                })
                .ToList()
        };
    }

    /// <summary>
    /// Returns totals per period (the dimension comes from request.PeriodType) over a single date
    /// range, with periods that have no rows filled in.
    /// </summary>
    private static async Task<GetSocialTrafficOverviewTrendApiResults> GetSocialTrafficOverviewTrendAsync(
        GetSocialTrafficOverviewTrendApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);

        var runReportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = periodDimension } },
            DimensionFilter = CreateSocialTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Metrics = { CreateTrafficPerformanceMetrics() }
        };
        // Orders the rows by the period dimension, using the numeric form of the ordering.
        runReportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension, false));

        var report = await RunReportAsync(client, runReportRequest, cancellationToken);

        // FillMissingPeriods gets the real rows keyed by their Date, plus a factory for any absent
        // period that sets only DateRange and Date, so metric properties on those items keep their
        // default values.
        return new GetSocialTrafficOverviewTrendApiResults {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Items = GoogleAnalyticsPeriodHelper.FillMissingPeriods(
                request.DateRange.StartDate,
                request.DateRange.EndDate,
                request.PeriodType,
                report.Rows
                    .Where(row => row.DimensionValues.Count > 0)
                    .Select(row =>
                    {
                        // The same period value is turned into both the period's range and its
                        // start date, so Date matches the key used for filling gaps.
                        var item = new SocialTrafficOverviewTrendApiItem
                        {
                            DateRange = GetTrendDateRange(row.DimensionValues[0].Value, request.PeriodType),
                            Date = GetTrendStartDate(row.DimensionValues[0].Value, request.PeriodType)
                        };
                        PopulateMetrics(item, row, report.MetricHeaders);
                        return item;
                    }),
                item => item.Date,
                period => new SocialTrafficOverviewTrendApiItem
                {
                    DateRange = period,
                    Date = period.FromDate
                })
        };
    }

    /// <summary>
    /// Returns per-source, per-period metric values for social traffic, optionally limited to the
    /// top sources, and caches the result by a key that includes the selected sources.
    /// </summary>
    private async Task<GetSocialTrafficTrendApiResults> GetSocialTrafficTrendAsync(
        GetSocialTrafficTrendApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // Duplicates are removed so each metric becomes exactly one report column and one
        // dictionary key; a duplicate key would make the ToDictionary calls below throw.
        var requestedMetrics = request.Metrics.Distinct().ToList();
        // A separate copy, so adding sessions for weighting does not change the caller's metric
        // list or the metric used to rank sources.
        var reportMetrics = requestedMetrics.ToList();
        IReadOnlyList<string>? selectedSources = null;
        GoogleAnalyticsPropertyQuotaModel? sourceSelectionQuota = null;

        if (RequiresSessionsForAggregation(requestedMetrics) &&
            !reportMetrics.Contains("sessions"))
        {
            reportMetrics.Add("sessions");
        }

        // With a limit, the top sources are first chosen by ranking on the first requested metric,
        // and the trend report is then filtered to those sources.
        if (request.Limit is not null)
        {
            var sourceSelection = await GetTopSocialSourcesAsync(
                request,
                requestedMetrics[0],
                request.Limit.Value,
                client,
                cancellationToken);
            selectedSources = sourceSelection.Sources;
            sourceSelectionQuota = sourceSelection.PropertyQuota;

            // No qualifying sources means the trend report would be empty, so it is skipped, and
            // only the quota from the selection query is returned.
            if (selectedSources.Count == 0)
            {
                return new GetSocialTrafficTrendApiResults { PropertyQuota = sourceSelectionQuota };
            }
        }

        // The cache key takes the selected sources as well as the request, so two requests that
        // differ only in top-source results never share an entry.
        var cacheKey = _cacheKeyHelper.CreateSocialTrafficTrendCacheKey(request, selectedSources);

        // On a cache hit no trend report runs, so the stored quota is replaced by the quota from
        // this call's source selection alone; with no limit that merge has only a null input.
        if (_cache.Get(cacheKey) is GetSocialTrafficTrendApiResults cachedResults)
        {
            return cachedResults with
            {
                PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(sourceSelectionQuota)
            };
        }

        // Holding this per-key lock while querying keeps concurrent callers with the same key from
        // running the same report twice.
        using var cacheLock = await GoogleAnalyticsCacheLock.AcquireAsync(cacheKey, cancellationToken);

        // Checked again after the lock is taken: a caller that waited may find the result that the
        // lock holder has just stored.
        if (_cache.Get(cacheKey) is GetSocialTrafficTrendApiResults lockedResults)
        {
            return lockedResults with
            {
                PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(sourceSelectionQuota)
            };
        }

        // 86400 seconds, one day, is passed to GetCacheDurationSecondsAsync as the default
        // duration.
        var cacheDurationSeconds = await GetCacheDurationSecondsAsync(request, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds, cancellationToken);
        // Groups by sessionSource and then by period, limited to the Organic Social and Paid
        // Social channel groups, with a source filter only when sources were selected.
        var report = await RunTrafficTrendReportAsync(
            request.PropertyId,
            request.DataStreamId,
            request.CountryId,
            [request.DateRange],
            request.PeriodType,
            ["sessionSource"],
            reportMetrics.Select(CreateSocialTrafficMetric),
            ["Organic Social", "Paid Social"],
            selectedSources is null ? null : CreateSocialSourceFilter(selectedSources),
            client,
            cancellationToken);

        // Dimension index 0 is the source and index 1 the period value; metric values are paired
        // with reportMetrics by position, so sessions, if it was added, appears as an extra key.
        var rows = report.Rows
            .Select(row => new SocialTrafficTrendApiItem
            {
                Source = row.DimensionValues[0].Value,
                DateRange = GetTrendDateRange(row.DimensionValues[1].Value, request.PeriodType),
                Date = GetTrendStartDate(row.DimensionValues[1].Value, request.PeriodType),
                Values = reportMetrics
                    .Select((metric, index) => new { Metric = metric, Value = row.MetricValues[index].Value })
                    .ToDictionary(item => item.Metric, item => ParseDecimalMetric(item.Value))
            })
            .ToList();

        // Uses the selected sources when there are any, so a chosen source with no rows still gets
        // a full zero-filled series; otherwise it uses each source seen in the rows, compared by
        // ordinal string equality.
        var sourceNames = selectedSources ?? rows
            .Select(item => item.Source)
            .Distinct(StringComparer.Ordinal)
            .ToList();
        // Every source ends up with an item for each period in the range; a missing source and
        // period pair is created with every report metric set to zero.
        var items = GoogleAnalyticsPeriodHelper.FillMissingEntityPeriods(
            request.DateRange.StartDate,
            request.DateRange.EndDate,
            request.PeriodType,
            sourceNames,
            source => source,
            rows,
            item => item.Source,
            item => item.Date,
            (source, period) => new SocialTrafficTrendApiItem
            {
                Source = source,
                DateRange = period,
                Date = period.FromDate,
                Values = reportMetrics.ToDictionary(metric => metric, _ => decimal.Zero)
            });

        // The quota merges the source-selection call, when there was one, with the trend report
        // call, so the caller sees what both queries used.
        var results = new GetSocialTrafficTrendApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(
                sourceSelectionQuota,
                ToPropertyQuota(report.PropertyQuota)),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Items = items,
        };
        // Stored with a size of 4096 and an expiry of cacheDurationSeconds, so the entry counts
        // toward any size limit on the cache.
        _cache.SetWithSize(cacheKey, results, 4096L, TimeSpan.FromSeconds(cacheDurationSeconds));

        return results;
    }

    /// <summary>
    /// Maps an allowed metric name to an API metric; any other name throws
    /// ArgumentOutOfRangeException, so callers must pass only these names.
    /// </summary>
    private static Metric CreateSocialTrafficMetric(string metric)
    {
        return metric switch
        {
            "sessions" => new Metric {
                Name = "sessions"
            },
            "engagedSessions" => new Metric {
                Name = "engagedSessions"
            },
            "engagementRate" => new Metric {
                Name = "engagementRate"
            },
            "newUsers" => new Metric {
                Name = "newUsers"
            },
            "keyEvents" => new Metric {
                Name = "keyEvents"
            },
            "sessionKeyEventRate" => new Metric {
                Name = "sessionKeyEventRate"
            },
            "averageEngagementTimePerSession" => new Metric {
                Name = "averageEngagementTimePerSession",
                Expression = "userEngagementDuration/sessions"
            },
            "screenPageViews" => new Metric {
                Name = "screenPageViews"
            },
            "totalRevenue" => new Metric {
                Name = "totalRevenue"
            },
            "averageSessionDuration" => new Metric {
                Name = "averageSessionDuration"
            },
            "bounceRate" => new Metric {
                Name = "bounceRate"
            },
            "purchaseRevenue" => new Metric {
                Name = "purchaseRevenue"
            },
            "eventCount" => new Metric {
                Name = "eventCount"
            },
            "eventValue" => new Metric {
                Name = "eventValue"
            },
            _ => throw new ArgumentOutOfRangeException(nameof(metric), metric, null)
        };
    }

    /// <summary>
    /// Returns the raw value of a metric by its position in reportMetrics, or "0" when the metric
    /// was not requested or the row has fewer values than that position.
    /// </summary>
    private static string GetSocialReportMetricValue(Row row, IList<string> reportMetrics, string metric)
    {
        var index = reportMetrics.IndexOf(metric);
        return index < 0 || row.MetricValues.Count <= index
            ? "0"
            : row.MetricValues[index].Value;
    }

    /// <summary>
    /// Returns one item per session source with every social-traffic metric, with sessions added
    /// when weighted aggregation needs it.
    /// </summary>
    private static async Task<GetSocialTrafficByNetworkApiResults> GetSocialTrafficByNetworkAsync(
        GetSocialTrafficByNetworkApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var requestedMetrics = GoogleAnalyticsConstants.Metrics.SocialTrafficMetricFields.ToList();
        var reportMetrics = requestedMetrics.ToList();
        if (RequiresSessionsForAggregation(requestedMetrics) &&
            !reportMetrics.Contains("sessions"))
        {
            reportMetrics.Add("sessions");
        }

        // Sorted by source name, and up to 250000 rows are requested, so in effect all sources are
        // returned.
        var report = await RunReportAsync(client, new RunReportRequest {
            Property = ToProperty(request.PropertyId),
            Dimensions = {
                new Dimension {
                    Name = "sessionSource"
                }
            },
            DimensionFilter = CreateSocialTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Metrics = { reportMetrics.Select(CreateSocialTrafficMetric) },
            OrderBys = {
                CreateDimensionOrderBy("sessionSource", false)
            },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        }, cancellationToken);

        // Each metric value is paired with reportMetrics by position, so the dictionary keys
        // follow the order of the request.
        return new GetSocialTrafficByNetworkApiResults {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Items = report.Rows.Select(row => new SocialTrafficByNetworkApiItem {
                Source = row.DimensionValues[0].Value,
                Values = reportMetrics
                    .Select((metric, index) => new { Metric = metric, Value = row.MetricValues[index].Value })
                    .ToDictionary(item => item.Metric, item => ParseDecimalMetric(item.Value))
            }).ToList()
        };
    }

    /// <summary>
    /// True when at least one metric is in the session-weighted set, in which case the values
    /// cannot simply be added across sources.
    /// </summary>
    private static bool RequiresSessionsForAggregation(IEnumerable<string> metrics)
    {
        return metrics.Any(GoogleAnalyticsConstants.Metrics.SocialTrafficSessionWeightedFields.Contains);
    }

    /// <summary>
    /// Combines one metric across several sources: plain metrics are summed, while session-weighted
    /// metrics are averaged with each source's sessions as its weight.
    /// </summary>
    private static decimal AggregateSocialTrafficMetric(
        IEnumerable<SocialTrafficByNetworkApiItem> sources,
        string metric)
    {
        // Buffered once, because the weighted case goes over the sources twice.
        var sourceList = sources.ToList();

        if (!GoogleAnalyticsConstants.Metrics.SocialTrafficSessionWeightedFields.Contains(metric))
        {
            return sourceList.Sum(source => GetSocialTrafficMetricValue(source, metric));
        }

        var totalSessions = sourceList.Sum(source => GetSocialTrafficMetricValue(
            source,
            "sessions"));
        // Zero total sessions returns zero instead of dividing by zero. For example, values 0.5
        // with 100 sessions and 0.2 with 300 sessions give (50 + 60) / 400 = 0.275.
        return totalSessions == decimal.Zero
            ? decimal.Zero
            : sourceList.Sum(source => GetSocialTrafficMetricValue(source, metric) * GetSocialTrafficMetricValue(
                source,
                "sessions")) / totalSessions;
    }

    /// <summary>
    /// A metric missing from a source's values counts as zero, both in sums and as a weight.
    /// </summary>
    private static decimal GetSocialTrafficMetricValue(SocialTrafficByNetworkApiItem source, string metric)
    {
        return source.Values.TryGetValue(metric, out var value)
            ? value
            : decimal.Zero;
    }

    /// <summary>
    /// Returns one item per campaign and source pair, so a campaign that runs on several networks
    /// appears once for each.
    /// </summary>
    private static async Task<GetTopSocialCampaignsApiResults> GetTopSocialCampaignsAsync(
        GetTopSocialCampaignsApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var requestedMetrics = GoogleAnalyticsConstants.Metrics.SocialTrafficMetricFields.ToList();
        var reportMetrics = requestedMetrics.ToList();
        if (RequiresSessionsForAggregation(requestedMetrics) &&
            !reportMetrics.Contains("sessions"))
        {
            reportMetrics.Add("sessions");
        }

        var runReportRequest = new RunReportRequest {
            Property = ToProperty(request.PropertyId),
            Dimensions = {
                new Dimension {
                    Name = "sessionCampaignName"
                },
                new Dimension {
                    Name = "sessionSource"
                }
            },
            DimensionFilter = CreateSocialTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Metrics = { reportMetrics.Select(CreateSocialTrafficMetric) },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };
        // Sorted by campaign name first and then by source within each campaign.
        runReportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionCampaignName", false));
        runReportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionSource", false));

        var report = await RunReportAsync(client, runReportRequest, cancellationToken);

        return new GetTopSocialCampaignsApiResults {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Campaigns = report.Rows
                .Select(row => new TopSocialCampaignApiItem {
                    Campaign = row.DimensionValues[0].Value,
                    Source = row.DimensionValues[1].Value,
                    Values = reportMetrics
                        .Select((metric, index) => new { Metric = metric, Value = row.MetricValues[index].Value })
                        .ToDictionary(item => item.Metric, item => ParseDecimalMetric(item.Value))
                })
                .ToList()
        };
    }

    /// <summary>
    /// Returns the landing pages with the most sessions, up to request.Limit, with each metric
    /// mapped to a typed property instead of a dictionary.
    /// </summary>
    private static async Task<GetTopSocialLandingPagesApiResults> GetTopSocialLandingPagesAsync(
        GetTopSocialLandingPagesApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var reportMetrics = GoogleAnalyticsConstants.Metrics.SocialTrafficMetricFields.ToList();
        var runReportRequest = new RunReportRequest {
            Property = ToProperty(request.PropertyId),
            Dimensions = {
                new Dimension {
                    Name = "landingPage"
                }
            },
            DimensionFilter = CreateSocialTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Limit = request.Limit,
            OrderBys = {
                new OrderBy {
                    // Sessions in descending order picks which pages fall within the limit; the
                    // landing page order added below breaks ties, so equal counts come back in a
                    // stable order.
                    Metric = new OrderBy.Types.MetricOrderBy {
                        MetricName = "sessions"
                    },
                    Desc = true
                }
            }
        };
        runReportRequest.OrderBys.Add(CreateDimensionOrderBy("landingPage", false));
        // Added after the orderings; the report still asks for the full metric list.
        runReportRequest.Metrics.AddRange(reportMetrics.Select(CreateSocialTrafficMetric));

        var report = await RunReportAsync(client, runReportRequest, cancellationToken);

        // Count metrics are parsed as integers and rates, durations and revenue as decimals; a
        // metric absent from the list reads as zero.
        return new GetTopSocialLandingPagesApiResults {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            LandingPages = report.Rows.Select(row => new TopSocialLandingPageApiItem {
                LandingPage = row.DimensionValues[0].Value,
                Sessions = ParseIntMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "sessions")),
                EngagedSessions = ParseIntMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "engagedSessions")),
                SessionKeyEventRate = ParseDecimalMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "sessionKeyEventRate")),
                AverageSessionDuration = ParseDecimalMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "averageSessionDuration")),
                AverageEngagementTimePerSession = ParseDecimalMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "averageEngagementTimePerSession")),
                BounceRate = ParseDecimalMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "bounceRate")),
                KeyEvents = ParseIntMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "keyEvents")),
                PurchaseRevenue = ParseDecimalMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "purchaseRevenue")),
                TotalRevenue = ParseDecimalMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "totalRevenue")),
                EngagementRate = ParseDecimalMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "engagementRate")),
                EventCount = ParseIntMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "eventCount")),
                EventValue = ParseDecimalMetric(GetSocialReportMetricValue(
                    row,
                    reportMetrics,
                    "eventValue"))
            }).ToList()
        };
    }

    /// <summary>
    /// Returns one item per device category with every social-traffic metric, with no ordering and
    /// no row limit set on the request.
    /// </summary>
    private static async Task<GetSocialTrafficByDeviceApiResults> GetSocialTrafficByDeviceAsync(
        GetSocialTrafficByDeviceApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var reportMetrics = GoogleAnalyticsConstants.Metrics.SocialTrafficMetricFields.ToList();
        var runReportRequest = new RunReportRequest {
            Property = ToProperty(request.PropertyId),
            Dimensions = {
                new Dimension {
                    Name = "deviceCategory"
                }
            },
            DimensionFilter = CreateSocialTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange }
        };
        runReportRequest.Metrics.AddRange(reportMetrics.Select(CreateSocialTrafficMetric));

        var report = await RunReportAsync(client, runReportRequest, cancellationToken);

        // As in the other breakdowns, each metric value is paired with reportMetrics by position
        // to build the item's dictionary.
        return new GetSocialTrafficByDeviceApiResults {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Devices = report.Rows.Select(row => new SocialTrafficByDeviceApiItem {
                DeviceCategory = row.DimensionValues[0].Value,
                Values = reportMetrics
                    .Select((metric, index) => new { Metric = metric, Value = row.MetricValues[index].Value })
                    .ToDictionary(item => item.Metric, item => ParseDecimalMetric(item.Value))
            }).ToList()
        };
    }
}
