/*
 * Answers the event dashboard's queries by turning dashboard input into Google Analytics Data API
 * requests and mapping the results into view models. The queries are an overview with a trend, key
 * event contribution, the event performance list and per-event breakdowns. Every public method
 * follows the same order: it awaits EnsureTrafficInsightsFeatureAsync, loads the site mapping by
 * id, derives date ranges from the requested period for that mapping, calls
 * IGoogleAnalyticsDataService, then maps. A failed mapping lookup or data call becomes a response
 * with IsSuccess false and the upstream Message. The static Create* helpers copy the mapping's GA
 * identifiers into each request.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Site mapping lookup and period-to-date-range conversion come from SeoDashboardServiceBase, which
/// receives every constructor dependency except the data service.
/// </summary>
internal class EventDashboardService : SeoDashboardServiceBase, IEventDashboardService
{
    /// <summary>
    /// Set once in the constructor and used by all four public methods for the report queries.
    /// </summary>
    IGoogleAnalyticsDataService _googleAnalyticsDataService;

    public EventDashboardService(
        ISiteMappingLoader siteMappingLoader,
        IGoogleAnalyticsDataService googleAnalyticsDataService,
        ILocalizationService localizationService,
        IGoogleAnalyticsAdminService googleAnalyticsAdminService,
        LicenseValidator licenseValidator,
        DorvatixOptions options) : base(siteMappingLoader, localizationService, googleAnalyticsAdminService, licenseValidator, options)
    {
        _googleAnalyticsDataService = googleAnalyticsDataService;
    }

    /// <summary>
    /// Builds totals for the current and previous period, plus a trend for the current period,
    /// optionally limited to one event name.
    /// </summary>
    public async Task<GetEventOverviewResponse> GetEventOverviewAsync(
        GetEventOverviewInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        // SiteMappingId must have a value: .Value on an empty nullable throws
        // InvalidOperationException rather than producing a failure response.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetEventOverviewResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // Both ranges are derived from the same period length, so the previous range acts as the
        // comparison baseline. The trend below uses only the current range.
        var (previousDateRange, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // One call carries both ranges, tagged "previous" and "current", and those tags are how
        // the two sets of totals are told apart during mapping.
        var overviewTask = _googleAnalyticsDataService.GetEventOverviewAsync(
            CreateEventOverviewApiRequest(
                siteMappingResult.Data,
                previousDateRange.FromDate,
                previousDateRange.ToDate,
                currentDateRange.FromDate,
                currentDateRange.ToDate,
                NormalizeFilterValue(input.EventName)),
            cancellationToken);

        // Started before the overview task is awaited, so the two API calls run concurrently. The
        // trend uses the same normalized event filter, which keeps it consistent with the totals.
        var trendTask = _googleAnalyticsDataService.GetEventOverviewTrendAsync(
            CreateEventOverviewTrendApiRequest(
                siteMappingResult.Data,
                currentDateRange.FromDate,
                currentDateRange.ToDate,
                NormalizeFilterValue(input.EventName),
                input.Period.GetPeriodType()),
            cancellationToken);

        // If either task faults, the exception propagates here and no response is built. The two
        // awaits that follow only unwrap results that have already finished.
        await Task.WhenAll(overviewTask, trendTask);

        var result = await overviewTask;
        var trendResult = await trendTask;

        // The overview result is checked first, so when both calls fail the caller sees the
        // overview's message.
        if (result.IsFailure || result.Data == null)
        {
            return new GetEventOverviewResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        if (trendResult.IsFailure || trendResult.Data == null)
        {
            return new GetEventOverviewResponse
            {
                IsSuccess = false,
                Message = trendResult.Message
            };
        }

        // Materialized once because it is searched twice below.
        var items = result.Data.Items.ToList();

        var response = new GetEventOverviewResponse
        {
            PropertyQuota = MergePropertyQuotas(result.Data, trendResult.Data),
            Data = new EventOverviewModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Current = CreateMetrics(items.FirstOrDefault(item => string.Equals(item.DateRangeName, "current", StringComparison.Ordinal))),
                Previous = CreateMetrics(items.FirstOrDefault(item => string.Equals(item.DateRangeName, "previous", StringComparison.Ordinal))),
                Trend = trendResult.Data.Items
                    .OrderBy(item => item.DateRange.FromDate)
                    .Select(item => CreateEventOverviewTrendItem(item))
                    .ToList()
            }
        };

        return response;
    }

    /// <summary>
    /// Returns the top key events for the current period with each one's share of all key events,
    /// plus an "Other" entry for the remainder.
    /// </summary>
    public async Task<GetKeyEventContributionResponse> GetKeyEventContributionAsync(
        GetKeyEventContributionInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetKeyEventContributionResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // Only the current range is needed; the previous range is discarded.
        var (_, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // input.Limit caps how many named events come back, and everything beyond it is folded
        // into "Other" below.
        var result = await _googleAnalyticsDataService.GetKeyEventContributionAsync(
            CreateKeyEventContributionApiRequest(
                siteMappingResult.Data,
                currentDateRange.FromDate,
                currentDateRange.ToDate,
                input.Limit),
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetKeyEventContributionResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // Percentages divide by the API's TotalKeyEvents, not by the sum of the returned items.
        // Example: a total of 200 with items of 120 and 50 gives 60.00 and 25.00.
        var rankedItems = result.Data.Items
            .Select(item => new KeyEventContributionItemModel
            {
                EventName = item.EventName,
                KeyEvents = item.KeyEvents,
                Percentage = CalculateContributionPercentage(item.KeyEvents, result.Data.TotalKeyEvents)
            })
            .ToList();

        // This is the part of the total not covered by the ranked items; in the example, 200 - 170
        // = 30. When the items account for the whole total or more, the result is zero or negative
        // and no entry is added.
        var otherKeyEvents = result.Data.TotalKeyEvents - rankedItems.Sum(item => item.KeyEvents);
        if (otherKeyEvents > 0)
        {
            // Appended after the ranked items, so it is always last in Items. In the example it
            // becomes Other with 30 key events and 15.00 percent.
            rankedItems.Add(new KeyEventContributionItemModel
            {
                EventName = "Other",
                KeyEvents = otherKeyEvents,
                Percentage = CalculateContributionPercentage(otherKeyEvents, result.Data.TotalKeyEvents)
            });
        }

        return new GetKeyEventContributionResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new KeyEventContributionModel
            {
                TotalKeyEvents = result.Data.TotalKeyEvents,
                Items = rankedItems
            }
        };
    }

    /// <summary>
    /// Returns one page of the event performance list for the current period, with pagination taken
    /// from the API's total row count.
    /// </summary>
    public async Task<GetEventPerformanceResponse> GetEventPerformanceAsync(
        GetEventPerformanceInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetEventPerformanceResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (_, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // The whole input is passed so paging, sorting, key-event filtering and search travel
        // together. An unsupported SortBy throws while the request is built, before any API call.
        var result = await _googleAnalyticsDataService.GetEventPerformanceAsync(
            CreateEventPerformanceApiRequest(
                siteMappingResult.Data,
                currentDateRange.FromDate,
                currentDateRange.ToDate,
                input),
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetEventPerformanceResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        return new GetEventPerformanceResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = result.Data.Items.Select(CreatePerformanceItem).ToList(),
            Pagination = input.ToPaginationData(result.Data.RowCount),
            CurrencyCode = result.Data.CurrencyCode
        };
    }

    /// <summary>
    /// Returns one page of a single event's metrics split by the requested dimension, along with a
    /// Total block.
    /// </summary>
    public async Task<GetEventBreakdownResponse> GetEventBreakdownAsync(
        GetEventBreakdownInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetEventBreakdownResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (_, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var result = await _googleAnalyticsDataService.GetEventBreakdownAsync(
            CreateEventBreakdownApiRequest(
                siteMappingResult.Data,
                currentDateRange.FromDate,
                currentDateRange.ToDate,
                input),
            cancellationToken);

        if (result.IsFailure || result.Data is null)
        {
            return new GetEventBreakdownResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        return new GetEventBreakdownResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = result.Data.Items.Select(CreateEventBreakdownItem).ToList(),
            Pagination = input.ToPaginationData(result.Data.RowCount),
            Total = CreateEventBreakdownTotal(result.Data.Total),
            CurrencyCode = result.Data.CurrencyCode
        };
    }

    /// <summary>
    /// The "previous" and "current" names set here are the keys GetEventOverviewAsync matches on,
    /// so the two must stay in step.
    /// </summary>
    private static GetEventOverviewApiRequest CreateEventOverviewApiRequest(
        Data.Entities.SiteMapping siteMapping,
        DateTime previousStartDate,
        DateTime previousEndDate,
        DateTime currentStartDate,
        DateTime currentEndDate,
        string? eventName)
    {
        return new GetEventOverviewApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            EventName = eventName,
            DateRanges = new[]
            {
                CreateNamedDateRange(previousStartDate, previousEndDate, "previous"),
                CreateNamedDateRange(currentStartDate, currentEndDate, "current")
            }
        };
    }

    /// <summary>
    /// Covers only the current range. PeriodType comes from the input period and is passed through
    /// unchanged.
    /// </summary>
    private static GetEventOverviewTrendApiRequest CreateEventOverviewTrendApiRequest(
        Data.Entities.SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        string? eventName,
        GscPeriodType periodType)
    {
        return new GetEventOverviewTrendApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            EventName = eventName,
            DateRange = Helpers.DateTimeHelper.CreateDateRange(startDate, endDate),
            PeriodType = periodType
        };
    }

    /// <summary>
    /// Lets the overview lookups pass a possibly null row straight to Populate.
    /// </summary>
    private static EventOverviewMetricsModel CreateMetrics(EventOverviewApiItem? item)
    {
        return new EventOverviewMetricsModel().Populate(item);
    }

    /// <summary>
    /// DateRange and Date are copied directly, and Populate fills the remaining values from the
    /// same API item.
    /// </summary>
    private static EventOverviewTrendItemModel CreateEventOverviewTrendItem(EventOverviewTrendApiItem item)
    {
        return new EventOverviewTrendItemModel
        {
            DateRange = item.DateRange,
            Date = item.Date
        }.Populate(item);
    }

    private static GetEventPerformanceApiRequest CreateEventPerformanceApiRequest(
        Data.Entities.SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        GetEventPerformanceInput input)
    {
        // Each accepted sort name maps to itself. Any other value, including null, throws
        // ArgumentException, which escapes GetEventPerformanceAsync instead of becoming a failure
        // response.
        var sortField = input.SortBy switch
        {
            "eventName" => "eventName",
            "isKeyEvent" => "isKeyEvent",
            "eventCount" => "eventCount",
            "activeUsers" => "activeUsers",
            "eventCountPerUser" => "eventCountPerUser",
            "keyEvents" => "keyEvents",
            "eventValue" => "eventValue",
            _ => throw new ArgumentException($"Unsupported event sort field: {input.SortBy}", nameof(input.SortBy))
        };

        return new GetEventPerformanceApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = Helpers.DateTimeHelper.CreateDateRange(startDate, endDate),
            Offset = input.Skip,
            Limit = input.Take,
            SortBy = sortField,
            SortDesc = input.SortDesc,
            IsKeyEvent = input.IsKeyEvent,
            AggregateByEventName = input.AggregateByEventName,
            SearchText = NormalizeFilterValue(input.SearchText)
        };
    }

    private static GetEventBreakdownApiRequest CreateEventBreakdownApiRequest(
        Data.Entities.SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        GetEventBreakdownInput input)
    {
        // A null SortBy falls back to eventCount, and any other string is forwarded as given.
        var sortField = input.SortBy ?? "eventCount";

        return new GetEventBreakdownApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            EventName = NormalizeFilterValue(input.EventName) ?? string.Empty,
            Dimension = NormalizeFilterValue(input.Dimension) ?? string.Empty,
            DateRange = Helpers.DateTimeHelper.CreateDateRange(startDate, endDate),
            Offset = input.Skip,
            Limit = input.Take,
            SortBy = sortField,
            SortDesc = input.SortDesc,
            SearchText = NormalizeFilterValue(input.SearchText)
        };
    }

    /// <summary>
    /// Carries only the date range and the limit; no event name or search filter is applied to this
    /// query.
    /// </summary>
    private static GetKeyEventContributionApiRequest CreateKeyEventContributionApiRequest(
        Data.Entities.SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        int limit)
    {
        return new GetKeyEventContributionApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = Helpers.DateTimeHelper.CreateDateRange(startDate, endDate),
            Limit = limit
        };
    }

    /// <summary>
    /// Treats null, empty and whitespace alike as no filter and trims anything else. For example, "
    /// purchase " becomes "purchase" and "   " becomes null.
    /// </summary>
    private static string? NormalizeFilterValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return value.Trim();
    }

    /// <summary>
    /// Copies the name and key-event flag directly, and Populate fills the remaining values from
    /// the same item.
    /// </summary>
    private static EventPerformanceItemModel CreatePerformanceItem(EventPerformanceApiItem item)
    {
        return new EventPerformanceItemModel
        {
            EventName = item.EventName,
            IsKeyEvent = item.IsKeyEvent
        }.Populate(item);
    }

    /// <summary>
    /// Copies the five values field by field into the model record, which derives from the API
    /// record type.
    /// </summary>
    private static EventBreakdownItemModel CreateEventBreakdownItem(EventBreakdownApiItem item)
    {
        return new EventBreakdownItemModel
        {
            DimensionValue = item.DimensionValue,
            EventCount = item.EventCount,
            ActiveUsers = item.ActiveUsers,
            KeyEvents = item.KeyEvents,
            EventValue = item.EventValue
        };
    }

    /// <summary>
    /// Performs the same field-by-field copy for the totals, producing the model record the
    /// response exposes.
    /// </summary>
    private static EventBreakdownTotalModel CreateEventBreakdownTotal(EventBreakdownMetricsApiModel total)
    {
        return new EventBreakdownTotalModel
        {
            EventCount = total.EventCount,
            ActiveUsers = total.ActiveUsers,
            KeyEvents = total.KeyEvents,
            EventValue = total.EventValue
        };
    }

    /// <summary>
    /// A zero total returns 0 instead of dividing by zero.
    /// </summary>
    private static decimal CalculateContributionPercentage(int keyEvents, int totalKeyEvents)
    {
        if (totalKeyEvents == 0)
        {
            return 0;
        }

        // Converting to decimal before multiplying avoids integer division and int overflow of
        // keyEvents * 100. Rounding is to two places with midpoints away from zero; for example, 1
        // of 3 gives 33.333…, which becomes 33.33, and 2 of 3 gives 66.67.
        return Math.Round((decimal)keyEvents * 100 / totalKeyEvents, 2, MidpointRounding.AwayFromZero);
    }
}
