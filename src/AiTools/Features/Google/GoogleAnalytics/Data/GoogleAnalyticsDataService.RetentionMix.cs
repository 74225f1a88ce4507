/*
 * Turns Google Analytics Data API responses into the assistant's retention, user mix and social
 * traffic result shapes, and exposes the social traffic queries. Report parsing first maps
 * dimension header names to column positions and lists metric header names in response order, then
 * reads each row by name through GetDimensionValue and GetMetricValue, so parsing does not depend
 * on how the response orders its columns. The public social traffic methods normalize or check the
 * request, build a cache key where they cache, and pass a query delegate and a failure message
 * resource to the shared report executors. The private overload builds the RunReportRequest and
 * maps rows by position. CreateCohorts, GetCohortDimension and GetCohortGranularity must all get
 * the same period type, so that cohort offsets count in the same unit as the cohort spans.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using global::Google.Analytics.Data.V1Beta;
using Infrastructure.Localization;
using Shared;
using Cohort = global::Google.Analytics.Data.V1Beta.Cohort;

/// <summary>
/// Partial class containing the retention, user mix and social traffic methods.
/// </summary>
internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
	/// <summary>
	/// Merges totalUsers from a separate period-only query into retention items
	/// keyed by period. The new/returning query may produce multiple
	/// rows per period (one per newVsReturning dimension value) which would mask
	/// the totalUsers values when combined.
	/// </summary>
	/// <param name="report">The Google Analytics report.</param>
	/// <param name="periodType">The period granularity.</param>
	/// <param name="totalUsersByPeriod">The total users by period dimension value.</param>
	/// <returns>The retention mix items ordered by period start.</returns>
	private static IEnumerable<RetentionUserMixApiItem> ParseRetentionUserMixItems(RunReportResponse report, GscPeriodType periodType, IReadOnlyDictionary<string, int> totalUsersByPeriod)
	{
		// The indexes are built per report because the position of the period column is only known
		// from this response's headers.
		var dimensionIndexes = CreateRetentionDimensionIndexes(report);
		// The name of the period dimension depends on the granularity, so grouping reads whichever
		// column the helper names for this period type.
		var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(periodType);

		// Group rows by period.
		var grouped = report.Rows
			.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
			.GroupBy(row => new
			{
				Period = GetDimensionValue(row, dimensionIndexes, periodDimension),
			});

		// Kept in response order: GetMetricValue uses a name's position in this list as the index
		// into each row's MetricValues.
		var metricNames = report.MetricHeaders.Select(header => header.Name).ToList();

		// Each group holds one period's rows, one per newVsReturning value. Rows with no dimension
		// or no metric values were dropped above, and a row whose period column is absent lands in
		// a group keyed by the empty string. The result is sorted by each period's parsed start
		// date, not by the raw dimension text.
		return grouped
			.Select(group =>
			{
				// Converts the raw period value into a from/to range for the chosen period type;
				// the ordering below relies on its FromDate.
				var dateRange = GoogleAnalyticsPeriodHelper.ParsePeriodRange(group.Key.Period, periodType);

				// A period missing from totalUsersByPeriod gets a total of 0 through
				// GetValueOrDefault, while its new and returning counts are still filled from its
				// rows. The range name is left empty here.
				return CreateRetentionUserMixItem(group, string.Empty, dateRange, dimensionIndexes, metricNames, totalUsersByPeriod.GetValueOrDefault(group.Key.Period));
			})
			.OrderBy(x => x.DateRange.FromDate)
			.ToList();
	}

	/// <summary>
	/// Maps a grouped new/returning response row to the retention mix API shape.
	/// </summary>
	/// <param name="labelledRows">The grouped report rows.</param>
	/// <param name="dateRangeName">The comparison date range name.</param>
	/// <param name="dateRange">The target comparison date range.</param>
	/// <param name="dimensionIndexes">The report dimension indexes.</param>
	/// <param name="metricNames">The report metric names.</param>
	/// <param name="totalUsers">The total users for the period.</param>
	/// <returns>The retention mix item.</returns>
	private static RetentionUserMixApiItem CreateRetentionUserMixItem(
		IEnumerable<Row> labelledRows,
		string dateRangeName,
		Shared.DateRange dateRange,
		IReadOnlyDictionary<string, int> dimensionIndexes,
		IReadOnlyList<string> metricNames,
		int totalUsers)
	{
		// Materialized once because the rows are filtered twice below.
		var rows = labelledRows.ToList();

		// Example: for one period, rows (new, newUsers 40) and (returning, activeUsers 60), with
		// 95 in totalUsersByPeriod, give NewUsers 40, ReturningUsers 60 and TotalUsers 95. The
		// total is never the sum of the two counts, so it can differ from 100.
		var newUsers = rows
			.Where(row => string.Equals(GetDimensionValue(row, dimensionIndexes, "newVsReturning"), "new", StringComparison.OrdinalIgnoreCase))
			.Sum(row => ParseIntMetric(GetMetricValue(row, metricNames, "newUsers")));

		// Returning users are counted from activeUsers, not newUsers. A row whose newVsReturning
		// value is neither "new" nor "returning", including an empty or missing value, adds to
		// neither count. Matching ignores case.
		var returningUsers = rows
			.Where(row => string.Equals(GetDimensionValue(row, dimensionIndexes, "newVsReturning"), "returning", StringComparison.OrdinalIgnoreCase))
			.Sum(row => ParseIntMetric(GetMetricValue(row, metricNames, "activeUsers")));

		// Date is set to the start of the same range.
		return new RetentionUserMixApiItem
		{
			DateRangeName = dateRangeName,
			DateRange = dateRange,
			Date = dateRange.FromDate,
			NewUsers = newUsers,
			ReturningUsers = returningUsers,
			TotalUsers = totalUsers,
		};
	}

	/// <summary>
	/// Maps a cohort response row to the retention cohort API shape.
	/// </summary>
	/// <param name="report">The Google Analytics report.</param>
	/// <param name="cohortDateRanges">The requested cohort date ranges by cohort name.</param>
	/// <returns>The cohort result items.</returns>
	private static IEnumerable<RetentionCohortApiItem> ParseRetentionCohortItems(RunReportResponse report, IReadOnlyDictionary<string, Shared.DateRange> cohortDateRanges)
	{
		var dimensionIndexes = CreateRetentionDimensionIndexes(report);

		var metricNames = report.MetricHeaders.Select(header => header.Name).ToList();

		// Rows need at least two dimension values, the cohort and its offset. Every cohort name in
		// the response must be a key of cohortDateRanges, because the indexer throws
		// KeyNotFoundException otherwise. The offset column is found through the name of the
		// second header, not a fixed name, since that name changes with the cohort granularity.
		// The offset text is parsed with the same integer helper as the metrics.
		return report.Rows
			.Where(row => row.DimensionValues.Count > 1 && row.MetricValues.Count > 0)
			.Select(row => new RetentionCohortApiItem
			{
				CohortName = GetDimensionValue(row, dimensionIndexes, "cohort"),
				DateRange = cohortDateRanges[GetDimensionValue(row, dimensionIndexes, "cohort")],
				Offset = ParseIntMetric(GetDimensionValue(row, dimensionIndexes, report.DimensionHeaders[1].Name)),
				CohortActiveUsers = ParseIntMetric(GetMetricValue(row, metricNames, "cohortActiveUsers")),
				CohortTotalUsers = ParseIntMetric(GetMetricValue(row, metricNames, "cohortTotalUsers"))
			})
			.ToList();
	}

	/// <summary>
	/// Creates GA cohorts for the selected date range and period granularity.
	/// </summary>
	/// <param name="dateRange">The inclusive analysis date range.</param>
	/// <param name="periodType">The cohort period granularity.</param>
	/// <returns>The GA cohort definitions.</returns>
	private static IEnumerable<Cohort> CreateCohorts(Shared.DateRange dateRange, GscPeriodType periodType)
	{
		// Times are dropped from both ends, so a range given with times still yields whole-day
		// cohorts.
		var cohortStart = dateRange.FromDate.Date;
		var current = cohortStart;

		// The end date is inclusive. If FromDate is after ToDate, no cohort is yielded. The
		// iterator is lazy, so this loop only runs when the result is enumerated.
		while (current <= dateRange.ToDate.Date)
		{
			// Example: Weekly over 1 to 20 January gives 1–7, 8–14, then 15–21 January, which is
			// clipped below to 15–20. Monthly from 1 March ends on 31 March (1 April minus one
			// day). Any other period type gives one-day cohorts.
			var currentCohortEnd = periodType switch
			{
				GscPeriodType.Weekly => current.AddDays(6),
				GscPeriodType.Monthly => current.AddMonths(1).AddDays(-1),
				_ => current
			};

			// The last cohort is cut at ToDate, so no cohort reaches past the requested range.
			var cohortEnd = currentCohortEnd > dateRange.ToDate.Date
				? dateRange.ToDate.Date
				: currentCohortEnd;

			// The name carries the start date, so the cohorts from one call get distinct names.
			// Each cohort groups users by the date of their first session.
			yield return new Cohort
			{
				Name = $"current_{current:yyyyMMdd}",
				Dimension = "firstSessionDate",
				DateRange = DateTimeHelper.CreateDateRange(current, cohortEnd)
			};

			// The step equals the span used above, so consecutive cohorts sit back to back with no
			// gap or overlap. This holds even when month arithmetic clamps a day, as each new
			// start is the day after the previous end.
			current = periodType switch
			{
				GscPeriodType.Weekly => current.AddDays(7),
				GscPeriodType.Monthly => current.AddMonths(1),
				_ => current.AddDays(1)
			};
		}
	}

	/// <summary>
	/// Gets the GA4 cohort dimension for the selected cohort period.
	/// </summary>
	/// <param name="periodType">The selected cohort period.</param>
	/// <returns>The cohort dimension name.</returns>
	private static string GetCohortDimension(GscPeriodType periodType) => periodType switch
	{
		GscPeriodType.Weekly => "cohortNthWeek",
		GscPeriodType.Monthly => "cohortNthMonth",
		_ => "cohortNthDay"
	};

	/// <summary>
	/// Gets the GA4 cohort granularity for the selected cohort period.
	/// </summary>
	/// <param name="periodType">The selected cohort period.</param>
	/// <returns>The cohort granularity.</returns>
	private static CohortsRange.Types.Granularity GetCohortGranularity(GscPeriodType periodType) => periodType switch
	{
		GscPeriodType.Weekly => CohortsRange.Types.Granularity.Weekly,
		GscPeriodType.Monthly => CohortsRange.Types.Granularity.Monthly,
		_ => CohortsRange.Types.Granularity.Daily
	};

	/// <summary>
	/// Builds retention dimension indexes by dimension name.
	/// </summary>
	/// <param name="report">The Google Analytics report.</param>
	/// <returns>The retention dimension indexes.</returns>
	private static Dictionary<string, int> CreateRetentionDimensionIndexes(RunReportResponse report)
	{
		// The value is the header's position in the response. The ordinal comparer makes lookups
		// case-sensitive, and ToDictionary throws ArgumentException if two headers share a name.
		return report.DimensionHeaders
			.Select((header, index) => new { header.Name, index })
			.ToDictionary(item => item.Name, item => item.index, StringComparer.Ordinal);
	}

	/// <summary>
	/// Gets a retention dimension value by name.
	/// </summary>
	/// <param name="row">The report row.</param>
	/// <param name="dimensionIndexes">The retention dimension indexes.</param>
	/// <param name="dimensionName">The dimension name.</param>
	/// <returns>The dimension value, or an empty string when missing.</returns>
	private static string GetDimensionValue(Row row, IReadOnlyDictionary<string, int> dimensionIndexes, string dimensionName)
	{
		// Returns the empty string, never null, when the name is not a header, when the row is
		// shorter than the index, or when the value is null. This lets callers compare and parse
		// without null checks.
		return dimensionIndexes.TryGetValue(dimensionName, out var index)
			? row.DimensionValues.ElementAtOrDefault(index)?.Value ?? string.Empty
			: string.Empty;
	}

	/// <summary>
	/// Gets a metric value by requested metric name.
	/// </summary>
	/// <param name="row">The report row.</param>
	/// <param name="metricNames">The report metric names in response order.</param>
	/// <param name="metricName">The metric name.</param>
	/// <returns>The metric value, or an empty string when missing.</returns>
	private static string GetMetricValue(Row row, IReadOnlyList<string> metricNames, string metricName)
	{
		// -1 marks a name that is not in the list.
		var index = -1;

		// A linear scan that stops at the first ordinal match, so with duplicate metric names the
		// first position wins.
		for (var offset = 0; offset < metricNames.Count; offset++)
		{
			if (string.Equals(metricNames[offset], metricName, StringComparison.Ordinal))
			{
				index = offset;
				break;
			}
		}

		// An unknown metric name, or a row with fewer values than headers, yields the empty
		// string.
		return index >= 0
			? row.MetricValues.ElementAtOrDefault(index)?.Value ?? string.Empty
			: string.Empty;
	}

	/// <summary>
	/// Fills retention metrics from a Google Analytics response row.
	/// </summary>
	/// <typeparam name="T">The metric target type.</typeparam>
	/// <param name="target">The metric target.</param>
	/// <param name="row">The report row.</param>
	/// <param name="metricNames">The report metric names in response order.</param>
	/// <returns>The populated target.</returns>
	private static T PopulateRetentionMetrics<T>(T target, Row row, IReadOnlyList<string> metricNames) where T : RetentionOverviewMetricsApiItem
	{
		// Each field is looked up by name, so a report need not request all of these metrics. A
		// metric absent from the response reaches the parser as the empty string. Counts use the
		// integer parser and rates, durations and money use the decimal parser.
		target.Active1DayUsers = ParseIntMetric(GetMetricValue(row, metricNames, "active1DayUsers"));
		target.Active7DayUsers = ParseIntMetric(GetMetricValue(row, metricNames, "active7DayUsers"));
		target.Active28DayUsers = ParseIntMetric(GetMetricValue(row, metricNames, "active28DayUsers"));
		target.Sessions = ParseIntMetric(GetMetricValue(row, metricNames, "sessions"));
		target.TotalUsers = ParseIntMetric(GetMetricValue(row, metricNames, "totalUsers"));
		target.ActiveUsers = ParseIntMetric(GetMetricValue(row, metricNames, "activeUsers"));
		target.EngagedSessions = ParseIntMetric(GetMetricValue(row, metricNames, "engagedSessions"));
		target.SessionKeyEventRate = ParseDecimalMetric(GetMetricValue(row, metricNames, "sessionKeyEventRate"));
		target.AverageSessionDuration = ParseDecimalMetric(GetMetricValue(row, metricNames, "averageSessionDuration"));
		target.AverageEngagementTimePerSession = ParseDecimalMetric(GetMetricValue(row, metricNames, "averageEngagementTimePerSession"));
		target.BounceRate = ParseDecimalMetric(GetMetricValue(row, metricNames, "bounceRate"));
		target.NewUsers = ParseIntMetric(GetMetricValue(row, metricNames, "newUsers"));
		target.KeyEvents = ParseIntMetric(GetMetricValue(row, metricNames, "keyEvents"));
		target.PurchaseRevenue = ParseDecimalMetric(GetMetricValue(row, metricNames, "purchaseRevenue"));
		target.TotalRevenue = ParseDecimalMetric(GetMetricValue(row, metricNames, "totalRevenue"));
		target.EngagementRate = ParseDecimalMetric(GetMetricValue(row, metricNames, "engagementRate"));
		target.EventCount = ParseIntMetric(GetMetricValue(row, metricNames, "eventCount"));
		target.EventCountPerUser = ParseDecimalMetric(GetMetricValue(row, metricNames, "eventCountPerUser"));
		target.UserKeyEventRate = ParseDecimalMetric(GetMetricValue(row, metricNames, "userKeyEventRate"));
		target.EventValue = ParseDecimalMetric(GetMetricValue(row, metricNames, "eventValue"));

		// The same instance is returned, so a caller can create and fill a target in one
		// expression.
		return target;
	}

	/// <summary>
	/// Querys Google Analytics for social traffic metrics.
	/// </summary>
	/// <param name="request">The social traffic request.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>The social traffic result.</returns>
	public async Task<Result<GetSocialTrafficApiResults>> GetSocialTrafficAsync(GetSocialTrafficApiRequest request, CancellationToken cancellationToken)
	{
		// The key is built from the request before execution. The lambda calls the private static
		// overload with the client the executor supplies, and the failure message is passed as a
		// resource selector rather than as translated text.
		var cacheKey = _cacheKeyHelper.CreateSocialTrafficCacheKey(request);
		return await ExecuteCachedReportAsync(
			request,
			cacheKey,
			(client, token) => GetSocialTrafficAsync(request, client, token),
			() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetSocialTraffic,
			cancellationToken,
			GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
	}

	/// <summary>
	/// Querys Google Analytics for social traffic overview metrics.
	/// </summary>
	/// <param name="request">The social traffic overview request.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>The social traffic overview result.</returns>
	public async Task<Result<GetSocialTrafficOverviewApiResults>> GetSocialTrafficOverviewAsync(GetSocialTrafficOverviewApiRequest request, CancellationToken cancellationToken)
	{
		// Materialized and written back, so the emptiness check, the cache key and later reads all
		// see one stable list.
		request.DateRanges = request.DateRanges.ToList();

		// Fails before any cache or API work when no range is given, using the general social
		// traffic failure message.
		if (!request.DateRanges.Any())
		{
			return Result<GetSocialTrafficOverviewApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetSocialTraffic));
		}

		var cacheKey = _cacheKeyHelper.CreateSocialTrafficOverviewCacheKey(request);
		return await ExecuteCachedReportAsync(
			request,
			cacheKey,
			(client, token) => GetSocialTrafficOverviewAsync(request, client, token),
			() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetSocialTraffic,
			cancellationToken,
			GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
	}

	/// <summary>
	/// Querys Google Analytics for social traffic overview trend metrics.
	/// </summary>
	/// <param name="request">The social traffic overview trend request.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>The social traffic overview trend result.</returns>
	public async Task<Result<GetSocialTrafficOverviewTrendApiResults>> GetSocialTrafficOverviewTrendAsync(GetSocialTrafficOverviewTrendApiRequest request, CancellationToken cancellationToken)
	{
		// Unlike the overview, this request is not checked before the cached query runs.
		var cacheKey = _cacheKeyHelper.CreateSocialTrafficOverviewTrendCacheKey(request);

		return await ExecuteCachedReportAsync(
			request,
			cacheKey,
			(client, token) => GetSocialTrafficOverviewTrendAsync(request, client, token),
			() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetSocialTrafficTrend,
			cancellationToken,
			GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
	}

	/// <summary>
	/// Querys Google Analytics for social traffic trend metrics.
	/// </summary>
	/// <param name="request">The social traffic trend request.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>The social traffic trend result.</returns>
	public async Task<Result<GetSocialTrafficTrendApiResults>> GetSocialTrafficTrendAsync(GetSocialTrafficTrendApiRequest request, CancellationToken cancellationToken)
	{
		// Duplicates are removed and written back before checking, so ["sessions", "sessions"]
		// becomes ["sessions"]. An empty metric list or a Limit of zero or less fails without
		// calling Google Analytics.
		request.Metrics = request.Metrics.Distinct().ToList();

		if (!request.Metrics.Any() || request.Limit <= 0)
		{
			return Result<GetSocialTrafficTrendApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetSocialTrafficTrend));
		}

		// No cache key is built here: this runs through ExecuteGoogleAnalyticsReportAsync, unlike
		// its siblings, which use ExecuteCachedReportAsync.
		return await ExecuteGoogleAnalyticsReportAsync(
			request,
			(client, token) => GetSocialTrafficTrendAsync(request, client, token),
			() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetSocialTrafficTrend,
			cancellationToken);
	}

	/// <summary>
	/// Querys Google Analytics for social traffic by network.
	/// </summary>
	/// <param name="request">The social traffic by network request.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>The social traffic by network result.</returns>
	public async Task<Result<GetSocialTrafficByNetworkApiResults>> GetSocialTrafficByNetworkAsync(GetSocialTrafficByNetworkApiRequest request, CancellationToken cancellationToken)
	{
		// Same cached pattern as the other social queries; each request type has its own key
		// builder, so different report kinds never share an entry.
		var cacheKey = _cacheKeyHelper.CreateSocialTrafficByNetworkCacheKey(request);
		return await ExecuteCachedReportAsync(
			request,
			cacheKey,
			(client, token) => GetSocialTrafficByNetworkAsync(request, client, token),
			() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetSocialTrafficByNetwork,
			cancellationToken,
			GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
	}

	/// <summary>
	/// Querys Google Analytics for top social campaigns.
	/// </summary>
	/// <param name="request">The top social campaigns request.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>The top social campaigns result.</returns>
	public async Task<Result<GetTopSocialCampaignsApiResults>> GetTopSocialCampaignsAsync(GetTopSocialCampaignsApiRequest request, CancellationToken cancellationToken)
	{
		// Campaign results use their own failure message, so an error names the report that
		// failed.
		var cacheKey = _cacheKeyHelper.CreateTopSocialCampaignsCacheKey(request);
		return await ExecuteCachedReportAsync(
			request,
			cacheKey,
			(client, token) => GetTopSocialCampaignsAsync(request, client, token),
			() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTopSocialCampaigns,
			cancellationToken,
			GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
	}

	/// <summary>
	/// Querys Google Analytics for top social landing pages.
	/// </summary>
	/// <param name="request">The top social landing pages request.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>The top social landing pages result.</returns>
	public async Task<Result<GetTopSocialLandingPagesApiResults>> GetTopSocialLandingPagesAsync(GetTopSocialLandingPagesApiRequest request, CancellationToken cancellationToken)
	{
		// Follows the same key, query delegate and failure message order as the other cached
		// calls.
		var cacheKey = _cacheKeyHelper.CreateTopSocialLandingPagesCacheKey(request);
		return await ExecuteCachedReportAsync(
			request,
			cacheKey,
			(client, token) => GetTopSocialLandingPagesAsync(request, client, token),
			() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTopSocialLandingPages,
			cancellationToken,
			GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
	}

	/// <summary>
	/// Querys Google Analytics for social traffic by device category.
	/// </summary>
	/// <param name="request">The social traffic by device request.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>The social traffic by device result.</returns>
	public async Task<Result<GetSocialTrafficByDeviceApiResults>> GetSocialTrafficByDeviceAsync(GetSocialTrafficByDeviceApiRequest request, CancellationToken cancellationToken)
	{
		// The device breakdown is cached under its own key builder like the other reports.
		var cacheKey = _cacheKeyHelper.CreateSocialTrafficByDeviceCacheKey(request);
		return await ExecuteCachedReportAsync(
			request,
			cacheKey,
			(client, token) => GetSocialTrafficByDeviceAsync(request, client, token),
			() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetSocialTrafficByDevice,
			cancellationToken,
			GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
	}

	/// <summary>
	/// Queries Google Analytics for social traffic metrics.
	/// </summary>
	/// <param name="request">The social traffic request.</param>
	/// <param name="client">The Google Analytics client.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>The social traffic result.</returns>
	private static async Task<GetSocialTrafficApiResults> GetSocialTrafficAsync(GetSocialTrafficApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
	{
		// Materialized because the ranges are sent in the request, counted, and searched once per
		// row.
		var dateRanges = request.DateRanges.ToList();

		// The metric order is a contract with the mapping below, which reads MetricValues[0] to
		// [5] by position, so reordering or inserting a metric breaks the mapping.
		// averageEngagementTimePerSession is defined by the expression
		// userEngagementDuration/sessions. No dimensions are requested.
		var runReportRequest = new RunReportRequest
		{
			Property = ToProperty(request.PropertyId),
			Metrics =
			{
				new Metric { Name = "sessions" },
				new Metric { Name = "engagedSessions" },
				new Metric { Name = "newUsers" },
				new Metric { Name = "keyEvents" },
				new Metric { Name = "averageEngagementTimePerSession", Expression = "userEngagementDuration/sessions" },
				new Metric { Name = "sessionKeyEventRate" }
			},
			DimensionFilter = CreateSocialTrafficDimensionFilter(request.DataStreamId, request.CountryId),
			DateRanges = { dateRanges }
		};

		var report = await RunReportAsync(client, runReportRequest, cancellationToken);
		// When more than one date range is requested, the Data API adds a dateRange dimension
		// whose value is the range name, so each row carries it as its first dimension value. With
		// a single range, rows have no dimensions and the name comes from that range.
		var hasNamedDateRanges = dateRanges.Count > 1;

		return new GetSocialTrafficApiResults
		{
			PropertyQuota = ToPropertyQuota(report.PropertyQuota),
			MetricsByDateRange = report.Rows.Select(row =>
			{
				// With one range whose Name is null, or with no ranges at all, the name is null
				// here and becomes the empty string below.
				var dateRangeName = hasNamedDateRanges
					? row.DimensionValues[0].Value
					: dateRanges.FirstOrDefault()?.Name;

				// Matched by exact ordinal name. A row whose name matches no request range gets a
				// default DateRange rather than an error.
				var dateRange = dateRanges.FirstOrDefault(range => string.Equals(range.Name, dateRangeName, StringComparison.Ordinal));

				return new SocialTrafficMetricsApiResults
				{
					DateRangeName = dateRangeName ?? string.Empty,
					DateRange = dateRange is null
						? default
						: new Shared.DateRange(
							GoogleAnalyticsDateTimeHelper.ParseInputDate(dateRange.StartDate),
							GoogleAnalyticsDateTimeHelper.ParseInputDate(dateRange.EndDate)),
					Sessions = ParseIntMetric(row.MetricValues[0].Value),
					EngagedSessions = ParseIntMetric(row.MetricValues[1].Value),
					NewUsers = ParseIntMetric(row.MetricValues[2].Value),
					KeyEvents = ParseIntMetric(row.MetricValues[3].Value),
					AverageEngagementTimePerSession = ParseDecimalMetric(row.MetricValues[4].Value),
					SessionKeyEventRate = ParseDecimalMetric(row.MetricValues[5].Value)
				};
			}).ToList()
		};
	}
}
