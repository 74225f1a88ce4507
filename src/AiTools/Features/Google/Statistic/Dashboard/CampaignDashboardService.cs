/*
 * Serves the campaign dashboard from web analytics data in three views: a two-period key-figure
 * comparison with a trend, a per-campaign sessions chart, and paged performance lists. Every
 * public method follows the same path. It checks the traffic insights feature, resolves the site
 * mapping by id, derives date ranges from the requested period, and builds a request from the
 * mapping's analytics account fields. It then calls the data service and maps the result into a
 * response. A failed mapping lookup or data call never throws here; it returns IsSuccess false
 * carrying the underlying message.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard
{
	/// <summary>
	/// The feature check, site mapping lookup, period-to-date-range conversion, named range
	/// creation and quota merging used below are inherited from the base class.
	/// </summary>
	internal class CampaignDashboardService : SeoDashboardServiceBase, ICampaignDashboardService
	{
		/// <summary>
		/// The only data source for all four queries; it supplies property quota, row counts and
		/// currency alongside the items.
		/// </summary>
		private readonly IGoogleAnalyticsDataService _googleAnalyticsDataService;

		public CampaignDashboardService(
			ISiteMappingLoader siteMappingLoader,
			IGoogleAnalyticsDataService googleAnalyticsDataService,
			ILocalizationService localizationService,
			IGoogleAnalyticsAdminService googleAnalyticsAdminService,
			LicenseValidator licenseValidator,
			DorvatixOptions options) : base(siteMappingLoader, localizationService, googleAnalyticsAdminService, licenseValidator, options)
		{
			_googleAnalyticsDataService = googleAnalyticsDataService;
		}

		public async Task<GetCampaignOverviewResponse> GetCampaignOverviewAsync(GetCampaignOverviewInput input, CancellationToken cancellationToken = default)
		{
			// The feature check is awaited first, so no mapping lookup or analytics request is
			// made before it completes.
			await EnsureTrafficInsightsFeatureAsync();

			// The id must be set: reading Value on an empty nullable throws
			// InvalidOperationException rather than returning a failure response.
			var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
			if(siteMappingResult.IsFailure || siteMappingResult.Data is null)
			{
				return new GetCampaignOverviewResponse
				{
					IsSuccess = false,
					Message = siteMappingResult.Message
				};
			}

			// The comparison range becomes the "previous" period and the current range the
			// "current" one in the overview request.
			var (comparisonDateRange, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
			// Both requests are started before either is awaited, so the totals query and the
			// trend query run concurrently.
			var overviewTask = _googleAnalyticsDataService.GetCampaignOverviewAsync(
				CreateCampaignOverviewApiRequest(
					siteMappingResult.Data,
					comparisonDateRange.FromDate,
					comparisonDateRange.ToDate,
					currentDateRange.FromDate,
					currentDateRange.ToDate),
				cancellationToken);
			var trendTask = _googleAnalyticsDataService.GetCampaignOverviewTrendAsync(
				CreateCampaignOverviewTrendApiRequest(
					siteMappingResult.Data,
					currentDateRange.FromDate,
					currentDateRange.ToDate,
					input.Period.GetPeriodType()),
				cancellationToken);

			// WhenAll waits for both and rethrows if either task faulted; the awaits that follow
			// only read results that are already complete.
			await Task.WhenAll(overviewTask, trendTask);

			var result = await overviewTask;
			var trendResult = await trendTask;
			// The overview is checked before the trend, so when both fail the overview's message
			// is the one returned.
			if(result.IsFailure || result.Data is null)
			{
				return new GetCampaignOverviewResponse
				{
					IsSuccess = false,
					Message = result.Message
				};
			}

			if(trendResult.IsFailure || trendResult.Data is null)
			{
				return new GetCampaignOverviewResponse
				{
					IsSuccess = false,
					Message = trendResult.Message
				};
			}

			// Materialised once because the list is searched twice, once for each named range.
			var items = result.Data.Items.ToList();

			return new GetCampaignOverviewResponse
			{
				PropertyQuota = SeoDashboardServiceBase.MergePropertyQuotas(result.Data, trendResult.Data),
				Data = new CampaignOverviewModel
				{
					CurrencyCode = result.Data.CurrencyCode,
					Previous = CreateMetrics(items.FirstOrDefault(x => string.Equals(x.DateRangeName, "previous", StringComparison.Ordinal))),
					Current = CreateMetrics(items.FirstOrDefault(x => string.Equals(x.DateRangeName, "current", StringComparison.Ordinal))),
					Trend = trendResult.Data.Items
						.OrderBy(x => x.DateRange.FromDate)
						.Select(item =>
						{
							// The mapper fills the shared metric fields; only the bucket's range
							// and date are copied by hand.
							var metrics = TrafficOverviewMetricsModelMapper.Populate(new CampaignKpiTrendItemModel
							{
								DateRange = item.DateRange,
								Date = item.Date
							}, item);
							return metrics;
						})
						.ToList()
				}
			};
		}

		public async Task<GetCampaignSessionsTrendResponse> GetCampaignSessionsTrendAsync(GetCampaignSessionsTrendInput input, CancellationToken cancellationToken = default)
		{
			await EnsureTrafficInsightsFeatureAsync();

			var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
			if(siteMappingResult.IsFailure || siteMappingResult.Data is null)
			{
				return new GetCampaignSessionsTrendResponse
				{
					IsSuccess = false,
					Message = siteMappingResult.Message
				};
			}

			// Computed once, then used both for the request bucketing and in the response so the
			// client can label the time axis.
			var periodType = input.Period.GetPeriodType();
			// Only the current range is needed; the comparison range is discarded.
			var (_, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
			var request = new GetCampaignSessionsTrendApiRequest
			{
				SiteMappingId = siteMappingResult.Data.Id,
				UserId = siteMappingResult.Data.GaCmsUserId,
				Email = siteMappingResult.Data.GaEmail,
				PropertyId = siteMappingResult.Data.GaPropertyId,
				DataStreamId = siteMappingResult.Data.GaDataStreamId,
				CountryId = siteMappingResult.Data.GaCountryId,
				DateRange = SeoDashboardServiceBase.CreateNamedDateRange(
					currentDateRange.FromDate,
					currentDateRange.ToDate,
					"current"),
				PeriodType = periodType,
				Limit = input.Limit
			};

			var result = await _googleAnalyticsDataService.GetCampaignSessionsTrendAsync(request, cancellationToken);
			if(result.IsFailure || result.Data is null)
			{
				return new GetCampaignSessionsTrendResponse
				{
					IsSuccess = false,
					Message = result.Message
				};
			}

			// Raw rows are regrouped into one series per campaign before returning.
			var series = BuildCampaignSessionsTrendSeries(result.Data.Items);

			return new GetCampaignSessionsTrendResponse
			{
				PropertyQuota = result.Data.PropertyQuota,
				Data = new CampaignSessionsTrendModel
				{
					PeriodType = periodType,
					Series = series
				}
			};
		}

		/// <summary>
		/// Groups rows by exact, case-sensitive campaign name, then merges rows of one campaign
		/// that share the calendar day of their FromDate. It sums their sessions and keeps the
		/// first row's DateRange. Series are ordered by total sessions descending, with ties
		/// ordered by name ignoring case. Example: A day1 3, A day1 2, A day2 4, B day1 9 gives A
		/// with points 5 and 4, total 9; B also totals 9, so A comes first by name.
		/// </summary>
		internal static List<CampaignSessionsTrendSeriesModel> BuildCampaignSessionsTrendSeries(IEnumerable<CampaignSessionsTrendApiItem> items)
		{
			return items
				.GroupBy(item => item.CampaignName, StringComparer.Ordinal)
				.Select(group => new
				{
					CampaignName = group.First().CampaignName,
					TotalSessions = group.Sum(item => item.Sessions),
					Points = group
						.GroupBy(item => item.DateRange.FromDate.Date)
						.OrderBy(points => points.Key)
						.Select(points => new CampaignSessionsTrendPointModel
						{
							DateRange = points.First().DateRange,
							Date = points.Key,
							Sessions = points.Sum(item => item.Sessions)
						})
						.ToList()
				})
				.OrderByDescending(item => item.TotalSessions)
				.ThenBy(item => item.CampaignName, StringComparer.OrdinalIgnoreCase)
				.Select(item => new CampaignSessionsTrendSeriesModel
				{
					CampaignName = item.CampaignName,
					Points = item.Points
				})
				.ToList();
		}

		/// <summary>
		/// Lists campaign performance for the current period only, with paging, sorting and search
		/// passed to the analytics query.
		/// </summary>
		public async Task<GetCampaignPerformanceResponse> GetCampaignPerformanceAsync(GetCampaignPerformanceInput input, CancellationToken cancellationToken = default)
		{
			await EnsureTrafficInsightsFeatureAsync();

			var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
			if(siteMappingResult.IsFailure || siteMappingResult.Data is null)
			{
				return new GetCampaignPerformanceResponse
				{
					IsSuccess = false,
					Message = siteMappingResult.Message
				};
			}

			// The sort field is normalised while the request is built, so an unsupported field
			// throws here rather than returning a failure response.
			var (_, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
			var result = await _googleAnalyticsDataService.GetCampaignPerformanceAsync(
				CreateCampaignPerformanceApiRequest(siteMappingResult.Data, currentDateRange.FromDate, currentDateRange.ToDate, input),
				cancellationToken);
			if(result.IsFailure || result.Data is null)
			{
				return new GetCampaignPerformanceResponse
				{
					IsSuccess = false,
					Message = result.Message
				};
			}

			return new GetCampaignPerformanceResponse
			{
				PropertyQuota = result.Data.PropertyQuota,
				Data = result.Data.Items.Select(item => TrafficPerformanceMetricsModelMapper.Populate(new CampaignPerformanceItemModel
				{
					CampaignName = item.CampaignName,
					AdSpend = item.AdSpend,
					CostPerKeyEvent = item.CostPerKeyEvent,
					Roas = item.Roas
				}, item)).ToList(),
				Pagination = input.ToPaginationData(result.Data.RowCount),
				CurrencyCode = result.Data.CurrencyCode
			};
		}

		/// <summary>
		/// Same flow and mapping as GetCampaignPerformanceAsync; it only calls the UTM variant of
		/// the data service query.
		/// </summary>
		public async Task<GetCampaignPerformanceResponse> GetUtmCampaignPerformanceAsync(GetCampaignPerformanceInput input, CancellationToken cancellationToken = default)
		{
			await EnsureTrafficInsightsFeatureAsync();

			var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
			if(siteMappingResult.IsFailure || siteMappingResult.Data is null)
			{
				return new GetCampaignPerformanceResponse
				{
					IsSuccess = false,
					Message = siteMappingResult.Message
				};
			}

			var (_, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
			var result = await _googleAnalyticsDataService.GetUtmCampaignPerformanceAsync(
				CreateCampaignPerformanceApiRequest(siteMappingResult.Data, currentDateRange.FromDate, currentDateRange.ToDate, input),
				cancellationToken);
			if(result.IsFailure || result.Data is null)
			{
				return new GetCampaignPerformanceResponse
				{
					IsSuccess = false,
					Message = result.Message
				};
			}

			return new GetCampaignPerformanceResponse
			{
				PropertyQuota = result.Data.PropertyQuota,
				Data = result.Data.Items.Select(item => TrafficPerformanceMetricsModelMapper.Populate(new CampaignPerformanceItemModel
				{
					CampaignName = item.CampaignName,
					AdSpend = item.AdSpend,
					CostPerKeyEvent = item.CostPerKeyEvent,
					Roas = item.Roas
				}, item)).ToList(),
				Pagination = input.ToPaginationData(result.Data.RowCount),
				CurrencyCode = result.Data.CurrencyCode
			};
		}

		/// <summary>
		/// The previous range is listed before the current one, and each is named so returned items
		/// can be matched back by DateRangeName.
		/// </summary>
		private static GetCampaignKpisApiRequest CreateCampaignOverviewApiRequest(
			SiteMapping siteMapping,
			DateTime previousStartDate,
			DateTime previousEndDate,
			DateTime currentStartDate,
			DateTime currentEndDate)
		{
			return new GetCampaignKpisApiRequest
			{
				SiteMappingId = siteMapping.Id,
				UserId = siteMapping.GaCmsUserId,
				Email = siteMapping.GaEmail,
				PropertyId = siteMapping.GaPropertyId,
				DataStreamId = siteMapping.GaDataStreamId,
				CountryId = siteMapping.GaCountryId,
				DateRanges =
				[
					SeoDashboardServiceBase.CreateNamedDateRange(previousStartDate, previousEndDate, "previous"),
					SeoDashboardServiceBase.CreateNamedDateRange(currentStartDate, currentEndDate, "current")
				]
			};
		}

		/// <summary>
		/// Uses one range that the data service splits into buckets according to the period type.
		/// </summary>
		private static GetCampaignKpisTrendApiRequest CreateCampaignOverviewTrendApiRequest(
			SiteMapping siteMapping,
			DateTime startDate,
			DateTime endDate,
			GscPeriodType periodType)
		{
			return new GetCampaignKpisTrendApiRequest
			{
				SiteMappingId = siteMapping.Id,
				UserId = siteMapping.GaCmsUserId,
				Email = siteMapping.GaEmail,
				PropertyId = siteMapping.GaPropertyId,
				DataStreamId = siteMapping.GaDataStreamId,
				CountryId = siteMapping.GaCountryId,
				DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
				PeriodType = periodType
			};
		}

		/// <summary>
		/// Shared by both performance lists; Skip and Take become Offset and Limit, and the sort
		/// field and search text are normalised.
		/// </summary>
		private static GetCampaignPerformanceApiRequest CreateCampaignPerformanceApiRequest(
			SiteMapping siteMapping,
			DateTime startDate,
			DateTime endDate,
			GetCampaignPerformanceInput input)
		{
			return new GetCampaignPerformanceApiRequest
			{
				SiteMappingId = siteMapping.Id,
				UserId = siteMapping.GaCmsUserId,
				Email = siteMapping.GaEmail,
				PropertyId = siteMapping.GaPropertyId,
				DataStreamId = siteMapping.GaDataStreamId,
				CountryId = siteMapping.GaCountryId,
				DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
				Offset = input.Skip,
				Limit = input.Take,
				SortBy = NormalizeSortBy(input.SortBy),
				SortDesc = input.SortDesc,
				SearchText = NormalizeFilterValue(input.SearchText)
			};
		}

		/// <summary>
		/// Translates the client's "campaignName" into the analytics dimension name
		/// "sessionCampaignName" and passes the four metric names through unchanged. Any other
		/// value, null included, falls to the discard arm and throws ArgumentException.
		/// </summary>
		private static string NormalizeSortBy(string sortBy)
		{
			return sortBy switch
			{
				"campaignName" => "sessionCampaignName",
				"keyEvents" or "totalRevenue" or "purchaseRevenue" or "sessions" => sortBy,
				_ => throw new ArgumentException($"Unsupported campaign sort field: {sortBy}", nameof(sortBy))
			};
		}

		/// <summary>
		/// Null, empty or whitespace-only text becomes null so no filter is applied; otherwise
		/// surrounding spaces are trimmed, e.g. "  spring " becomes "spring".
		/// </summary>
		private static string? NormalizeFilterValue(string? value)
		{
			return string.IsNullOrWhiteSpace(value)
				? null
				: value.Trim();
		}

		/// <summary>
		/// Fills a fresh metrics model from one named-range row using the same mapper as the trend
		/// buckets.
		/// </summary>
		private static CampaignKpiMetricsModel CreateMetrics(CampaignKpisApiItem item)
		{
			return TrafficOverviewMetricsModelMapper.Populate(new CampaignKpiMetricsModel(), item);
		}
	}
}
