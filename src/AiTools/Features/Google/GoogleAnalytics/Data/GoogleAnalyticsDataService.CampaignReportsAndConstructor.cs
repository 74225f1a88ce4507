/*
 * Queries a web analytics property through the Data API for campaign reports: a KPI trend per
 * period, a sessions trend for the top campaigns, paged campaign performance enriched with ad
 * cost, and the property's countries. Each report method builds a RunReportRequest, runs it
 * through the shared RunReportAsync, maps the rows to API items and converts the response quota.
 * When a result needs several reports, it merges their quotas. Trend results are padded by the
 * period helper so every period in the date range appears. Campaign filters exclude the "(not
 * set)" campaign and scope to the requested data stream and country, while the cost enrichment
 * filters by campaign name alone.
 */
using Google.Analytics.Data.V1Beta;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Builds one report with a single period dimension and the shared traffic metrics, then pads
    /// it into a gapless series of periods.
    /// </summary>
    private static async Task<GetCampaignKpisTrendApiResults> GetCampaignOverviewTrendAsync(GetCampaignKpisTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // The period type picks which time dimension the report groups by, and the same value is
        // reused below for ordering and for parsing each row's period.
        string dimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        // The metric array is kept in a local because its length later decides which rows have
        // every metric the populate step reads.
        Metric[] campaignMetrics = GoogleAnalyticsDataService.CreateTrafficPerformanceMetrics();
        RunReportRequest reportRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = dimension } },
            DimensionFilter = GoogleAnalyticsDataService.CreateCampaignDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Metrics = { campaignMetrics }
        };
        // Periods are ordered numerically by their dimension value rather than alphabetically, so
        // the series comes back in time order.
        reportRequest.OrderBys.Add(GoogleAnalyticsDataService.CreateNumericDimensionOrderBy(dimension));
        RunReportResponse reportResponse = await RunReportAsync(client, reportRequest, cancellationToken);
        // Rows missing the period value or any requested metric are dropped before mapping. For
        // example, a three-period range whose report has rows only for the first and third periods
        // yields three items, and the middle one carries just DateRange and Date, leaving its
        // metrics at their defaults.
        return new GetCampaignKpisTrendApiResults
        {
            PropertyQuota = ToPropertyQuota(reportResponse.PropertyQuota),
            Items = GoogleAnalyticsPeriodHelper.FillMissingPeriods(request.DateRange.StartDate, request.DateRange.EndDate, request.PeriodType, reportResponse.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= campaignMetrics.Length).Select(row =>
            {
                // Both the period's range and its start date are derived from the same raw
                // dimension value, and the start date is the key the filler uses to match rows to
                // periods.
                CampaignKpisTrendApiItem item = new()
                {
                    DateRange = GetTrendDateRange(row.DimensionValues[0].Value, request.PeriodType),
                    Date = GetTrendStartDate(row.DimensionValues[0].Value, request.PeriodType)
                };
                GoogleAnalyticsDataService.PopulateTrafficOverviewMetrics(item, row);
                return item;
            }), item => item.Date, period => new CampaignKpisTrendApiItem
            {
                DateRange = period,
                Date = period.FromDate
            })
        };
    }

    /// <summary>
    /// Runs two reports. The first picks the top campaigns by sessions, and the second breaks those
    /// campaigns down by period, so the trend only ever covers the campaigns chosen first.
    /// </summary>
    private static async Task<GetCampaignSessionsTrendApiResults> GetCampaignSessionsTrendAsync(GetCampaignSessionsTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        const string campaignNameDimension = "sessionCampaignName";
        RunReportRequest reportRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = campaignNameDimension } },
            Metrics = { new Metric { Name = "sessions" } },
            DimensionFilter = GoogleAnalyticsDataService.CreateCampaignDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Limit = request.Limit,
            OrderBys =
            {
                new OrderBy
                {
                    // Campaigns are ranked by sessions, highest first, and the request Limit caps
                    // how many are kept. The name order added next breaks ties so the same
                    // campaigns are picked each time.
                    Metric = new OrderBy.Types.MetricOrderBy { MetricName = "sessions" },
                    Desc = true
                }
            }
        };
        reportRequest.OrderBys.Add(GoogleAnalyticsDataService.CreateDimensionOrderBy(campaignNameDimension));
        RunReportResponse topCampaignsResponse = await RunReportAsync(client, reportRequest, cancellationToken);
        // ElementAtOrDefault tolerates rows without a dimension value. Blank names are removed
        // before the cast, so the list holds only non-null names.
        List<string> campaignNames = topCampaignsResponse.Rows.Select(row => row.DimensionValues.ElementAtOrDefault(0)?.Value).Where(name => !string.IsNullOrWhiteSpace(name)).Cast<string>().ToList();
        // With no campaign names the trend report is skipped, and the result carries only the
        // first report's quota with Items left at its default.
        if (!campaignNames.Any())
        {
            return new GetCampaignSessionsTrendApiResults
            {
                PropertyQuota = ToPropertyQuota(topCampaignsResponse.PropertyQuota)
            };
        }
        // The second report's filter ANDs the stream, country and "(not set)" filter with an
        // exact, case-sensitive OR over the chosen names. Its high row limit is meant to return
        // every campaign-period combination in one page.
        string dimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        RunReportRequest trendReportRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = campaignNameDimension },
                new Dimension { Name = dimension }
            },
            Metrics = { new Metric { Name = "sessions" } },
            DimensionFilter = GoogleAnalyticsDataService.CombineDimensionFilters(GoogleAnalyticsDataService.CreateCampaignDimensionFilter(request.DataStreamId, request.CountryId), GoogleAnalyticsDataService.CreateCampaignNameFilter(campaignNames)),
            DateRanges = { request.DateRange },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };
        RunReportResponse trendResponse = await RunReportAsync(client, trendReportRequest, cancellationToken);
        // Rows need both the campaign and the period dimension plus the sessions metric, and the
        // period value sits at index 1 because the campaign dimension is listed first.
        List<CampaignSessionsTrendApiItem> existingItems = trendResponse.Rows.Where(row => row.DimensionValues.Count >= 2 && row.MetricValues.Count > 0).Select(row => new CampaignSessionsTrendApiItem
        {
            CampaignName = row.DimensionValues[0].Value,
            DateRange = GetTrendDateRange(row.DimensionValues[1].Value, request.PeriodType),
            Date = GetTrendStartDate(row.DimensionValues[1].Value, request.PeriodType),
            Sessions = ParseIntMetric(row.MetricValues[0].Value)
        }).ToList();
        // Padding is done per campaign. With 3 campaigns and a 4-week range at weekly granularity,
        // the result has 12 items, and any campaign-week pair missing from the report gets an item
        // with zero sessions left at its default.
        IReadOnlyList<CampaignSessionsTrendApiItem> items = GoogleAnalyticsPeriodHelper.FillMissingEntityPeriods(request.DateRange.StartDate, request.DateRange.EndDate, request.PeriodType, campaignNames, campaignName => campaignName, existingItems, item => item.CampaignName, item => item.Date, (campaignName, period) => new CampaignSessionsTrendApiItem
        {
            CampaignName = campaignName,
            DateRange = period,
            Date = period.FromDate
        });
        // The quotas of both reports are merged so the caller sees the combined cost of the two
        // calls.
        return new GetCampaignSessionsTrendApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(ToPropertyQuota(topCampaignsResponse.PropertyQuota), ToPropertyQuota(trendResponse.PropertyQuota)),
            Items = items
        };
    }

    /// <summary>
    /// Produces one page of campaign rows, using Limit and Offset with RowCount as the total. Ad
    /// spend, cost per key event and return on ad spend are then attached from separate cost
    /// reports when grouping by session campaign name.
    /// </summary>
    private static async Task<GetCampaignPerformanceApiResults> GetCampaignPerformanceAsync(GetCampaignPerformanceApiRequest request, string campaignDimension, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        Metric[] performanceMetrics = GoogleAnalyticsDataService.CreateTrafficPerformanceMetrics();
        RunReportRequest reportRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = campaignDimension } },
            Metrics = { performanceMetrics },
            DimensionFilter = GoogleAnalyticsDataService.CombineDimensionFilters(GoogleAnalyticsDataService.CreateCampaignDimensionFilter(request.DataStreamId, request.CountryId, campaignDimension), GoogleAnalyticsDataService.CreateCampaignPerformanceFilter(request, campaignDimension)),
            DateRanges = { request.DateRange },
            Limit = request.Limit,
            Offset = request.Offset
        };
        // The caller's sort key decides the primary order, and the campaign dimension is added as
        // a secondary order so rows with equal values keep a stable order across pages.
        reportRequest.OrderBys.AddRange(GoogleAnalyticsDataService.CreateCampaignPerformanceOrderBys(request, campaignDimension));
        RunReportResponse reportResponse = await RunReportAsync(client, reportRequest, cancellationToken);
        List<CampaignPerformanceApiItem> items = reportResponse.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= performanceMetrics.Length).Select(row =>
        {
            CampaignPerformanceApiItem item = new()
            {
                CampaignName = row.DimensionValues[0].Value
            };
            GoogleAnalyticsDataService.PopulateTrafficPerformanceMetrics(item, row);
            return item;
        }).ToList();
        // Cost is only fetched when grouping by session campaign name, because the cost reports
        // are keyed by that dimension. Any other grouping gets the empty report, and its items
        // keep no cost data.
        GoogleAnalyticsDataService.CampaignPerformanceCostReport costReport = campaignDimension == "sessionCampaignName" ? await GetCampaignPerformanceCostAsync(request.PropertyId, request.DateRange, items, client, cancellationToken) : GoogleAnalyticsDataService.CampaignPerformanceCostReport.Empty;
        foreach (CampaignPerformanceApiItem item in items)
        {
            GoogleAnalyticsDataService.CampaignPerformanceCostItem cost;
            // Campaigns the cost report did not return keep AdSpend unset.
            if (!costReport.Items.TryGetValue(item.CampaignName, out cost))
            {
                continue;
            }
            item.AdSpend = cost.AdSpend;
            GoogleAnalyticsDataService.CampaignPerformanceWorldwideMetrics campaignPerformanceWorldwideMetrics = cost.WorldwideMetrics;
            // Without worldwide metrics for a campaign, only AdSpend is filled and the two ratios
            // stay unset.
            if (campaignPerformanceWorldwideMetrics == null)
            {
                continue;
            }
            // Both ratios divide spend and revenue taken from the cost reports, not from this
            // page's stream- and country-filtered metrics.
            item.CostPerKeyEvent = GoogleAnalyticsDataService.CalculateCostPerKeyEvent(cost.AdSpend, campaignPerformanceWorldwideMetrics.KeyEvents);
            item.Roas = GoogleAnalyticsDataService.CalculateRoas(campaignPerformanceWorldwideMetrics.PurchaseRevenue, cost.AdSpend);
        }
        // The currency code falls back to an empty string when the response has no metadata.
        return new GetCampaignPerformanceApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(ToPropertyQuota(reportResponse.PropertyQuota), costReport.PropertyQuota),
            Items = items,
            RowCount = reportResponse.RowCount,
            CurrencyCode = reportResponse.Metadata?.CurrencyCode ?? string.Empty
        };
    }

    /// <summary>
    /// Fetches ad cost for the given campaigns and, when any cost exists, a second report of key
    /// events and purchase revenue for the same campaigns. It returns both keyed by campaign name,
    /// compared ordinally.
    /// </summary>
    private static async Task<GoogleAnalyticsDataService.CampaignPerformanceCostReport> GetCampaignPerformanceCostAsync(string propertyId, DateRange dateRange, IEnumerable<CampaignPerformanceApiItem> campaigns, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        const string campaignDimensionName = "sessionCampaignName";
        const string costMetricName = "advertiserAdCost";
        // Names are deduplicated ordinally, matching the case-sensitive filter and the ordinal
        // dictionaries below. An empty list returns the empty report without calling the API.
        List<string> campaignNames = campaigns.Select(campaign => campaign.CampaignName).Where(name => !string.IsNullOrWhiteSpace(name)).Distinct(StringComparer.Ordinal).ToList();
        if (campaignNames.Count == 0)
        {
            return GoogleAnalyticsDataService.CampaignPerformanceCostReport.Empty;
        }
        RunReportRequest reportRequest = new()
        {
            Property = ToProperty(propertyId),
            Dimensions = { new Dimension { Name = campaignDimensionName } },
            Metrics =
            {
                new Metric
                {
                    Name = costMetricName
                }
            },
            DimensionFilter = GoogleAnalyticsDataService.CreateCampaignPerformanceCostFilter(campaignNames),
            DateRanges = { dateRange },
            Limit = campaignNames.Count
        };
        RunReportResponse reportResponse = await RunReportAsync(client, reportRequest, cancellationToken);
        // Rows are grouped and summed by name, so a name appearing in several rows still yields
        // one total. For example, rows of 12.50 and 7.50 for one campaign give 20.00.
        Dictionary<string, decimal> costs = reportResponse.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0).GroupBy(row => row.DimensionValues[0].Value, StringComparer.Ordinal).ToDictionary(group => group.Key, group => group.Sum(row => GoogleAnalyticsDataService.ParseDecimalMetric(row.MetricValues[0].Value)), StringComparer.Ordinal);
        // When no cost rows come back, the worldwide report is skipped but the cost report's quota
        // is still returned.
        if (costs.Count == 0)
        {
            return GoogleAnalyticsDataService.CampaignPerformanceCostReport.Empty with
            {
                PropertyQuota = ToPropertyQuota(reportResponse.PropertyQuota)
            };
        }
        // The clone keeps the campaign-name filter, date range and limit but only swaps the
        // metrics. Because no stream or country filter is added, key events and revenue cover the
        // same scope as the cost query.
        RunReportRequest worldwideReportRequest = reportRequest.Clone();
        // Empty rows are kept so campaigns with no key events or revenue can still come back with
        // zero values.
        worldwideReportRequest.KeepEmptyRows = true;
        worldwideReportRequest.Metrics.Clear();
        worldwideReportRequest.Metrics.Add(new Metric
        {
            Name = "keyEvents"
        });
        worldwideReportRequest.Metrics.Add(new Metric
        {
            Name = "purchaseRevenue"
        });
        RunReportResponse worldwideReportResponse = await RunReportAsync(client, worldwideReportRequest, cancellationToken);
        // The key events metric is read from index 0 and purchase revenue from index 1, following
        // the order in which they were added. Rows with fewer than two metric values are skipped.
        Dictionary<string, GoogleAnalyticsDataService.CampaignPerformanceWorldwideMetrics> worldwideMetrics = worldwideReportResponse.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= 2).GroupBy(row => row.DimensionValues[0].Value, StringComparer.Ordinal).ToDictionary(group => group.Key, group => new GoogleAnalyticsDataService.CampaignPerformanceWorldwideMetrics(group.Sum(row => GoogleAnalyticsDataService.ParseDecimalMetric(row.MetricValues[0].Value)), group.Sum(row => GoogleAnalyticsDataService.ParseDecimalMetric(row.MetricValues[1].Value))), StringComparer.Ordinal);
        // Only campaigns with a cost entry appear in the report, and a campaign with cost but no
        // worldwide row gets null worldwide metrics.
        return new GoogleAnalyticsDataService.CampaignPerformanceCostReport(costs.ToDictionary(pair => pair.Key, pair => new GoogleAnalyticsDataService.CampaignPerformanceCostItem(pair.Value, worldwideMetrics.GetValueOrDefault(pair.Key)), StringComparer.Ordinal), GoogleAnalyticsPropertyQuotaMerger.Merge(ToPropertyQuota(reportResponse.PropertyQuota), ToPropertyQuota(worldwideReportResponse.PropertyQuota)));
    }

    /// <summary>
    /// The stream and country filter is ANDed with a negated exact match on "(not set)", so
    /// unattributed traffic is excluded from every campaign report.
    /// </summary>
    private static FilterExpression CreateCampaignDimensionFilter(string dataStreamId, string countryId, string campaignDimension = "sessionCampaignName")
    {
        return new FilterExpression
        {
            AndGroup = new FilterExpressionList
            {
                Expressions =
                {
                    GoogleAnalyticsDataService.CreateDimensionFilter(dataStreamId, countryId),
                    new FilterExpression
                    {
                        NotExpression = GoogleAnalyticsDataService.CreateStringDimensionFilter(campaignDimension, "(not set)")
                    }
                }
            }
        };
    }

    /// <summary>
    /// Builds an OR of exact, case-sensitive matches, one per name, so campaigns whose names differ
    /// only in letter case stay separate.
    /// </summary>
    private static FilterExpression CreateCampaignNameFilter(IEnumerable<string> campaignNames)
    {
        FilterExpression filterExpression = new()
        {
            OrGroup = new FilterExpressionList()
        };
        filterExpression.OrGroup.Expressions.AddRange(campaignNames.Select(campaignName => GoogleAnalyticsDataService.CreateStringDimensionFilter("sessionCampaignName", campaignName, caseSensitive: true)));
        return filterExpression;
    }

    private static FilterExpression CreateCampaignPerformanceCostFilter(IEnumerable<string> campaignNames)
    {
        // Blank and duplicate names are dropped again here, so the in-list filter receives each
        // name once.
        List<string> namedCampaigns = campaignNames.Where(name => !string.IsNullOrWhiteSpace(name)).Distinct(StringComparer.Ordinal).ToList();
        return new FilterExpression
        {
            Filter = new Filter
            {
                FieldName = "sessionCampaignName",
                InListFilter = new Filter.Types.InListFilter
                {
                    CaseSensitive = true,
                    Values = { namedCampaigns }
                }
            }
        };
    }

    /// <summary>
    /// Returns null when there is no search text. Otherwise it returns a contains filter on the
    /// grouping dimension, wrapped in a single-item OR group.
    /// </summary>
    private static FilterExpression? CreateCampaignPerformanceFilter(GetCampaignPerformanceApiRequest request, string campaignDimension)
    {
        List<FilterExpression> filterExpressions = new();
        if (!string.IsNullOrWhiteSpace(request.SearchText))
        {
            FilterExpression item = new()
            {
                OrGroup = new FilterExpressionList()
            };
            item.OrGroup.Expressions.Add(GoogleAnalyticsDataService.CreateContainsDimensionFilter(campaignDimension, request.SearchText));
            filterExpressions.Add(item);
        }
        return filterExpressions.Count switch
        {
            0 => null,
            1 => filterExpressions[0],
            _ => new FilterExpression
            {
                AndGroup = new FilterExpressionList
                {
                    Expressions = { filterExpressions }
                }
            },
        };
    }

    /// <summary>
    /// Recognised sort keys map to their own order. Any other or missing key falls back to
    /// sessions, and the direction flag applies to both the primary and the tie-breaking name
    /// order.
    /// </summary>
    private static IEnumerable<OrderBy> CreateCampaignPerformanceOrderBys(GetCampaignPerformanceApiRequest request, string campaignDimension)
    {
        return new List<OrderBy>
        {
            request.SortBy switch
            {
                "sessionCampaignName" => GoogleAnalyticsDataService.CreateDimensionOrderBy(campaignDimension, request.SortDesc),
                "keyEvents" => GoogleAnalyticsDataService.CreateMetricOrderBy("keyEvents", request.SortDesc),
                "totalRevenue" => GoogleAnalyticsDataService.CreateMetricOrderBy("totalRevenue", request.SortDesc),
                "purchaseRevenue" => GoogleAnalyticsDataService.CreateMetricOrderBy("purchaseRevenue", request.SortDesc),
                _ => GoogleAnalyticsDataService.CreateMetricOrderBy("sessions", request.SortDesc),
            },
            GoogleAnalyticsDataService.CreateDimensionOrderBy(campaignDimension, request.SortDesc)
        };
    }

    /// <summary>
    /// Stores the injected services in fields and keeps the options for the OAuth check in the
    /// countries lookup, while the base class receives the options and the HTTP client factory.
    /// </summary>
    public GoogleAnalyticsDataService(GoogleAnalyticsDataCacheKeyHelper cacheHelper, DorvatixOptions options, AiAssistantHttpClientFactory httpClientFactory, IGoogleConnectionService googleConnectionService, IGoogleConnectionLoader googleConnectionLoader, IGoogleAnalyticsDataServiceFactory googleAnalyticsDataServiceFactory, IGoogleServiceAccountLoader googleServiceAccountLoader, ILocalizationService localizationService, IGoogleAnalyticsAdminService googleAnalyticsAdminService, IAiAssistantMemoryCache memoryCache)
        : base(options, httpClientFactory)
    {
        _cacheKeyHelper = cacheHelper;
        _connectionService = googleConnectionService;
        _connectionLoader = googleConnectionLoader;
        _dataServiceFactory = googleAnalyticsDataServiceFactory;
        _serviceAccountLoader = googleServiceAccountLoader;
        _localizationService = localizationService;
        _adminService = googleAnalyticsAdminService;
        _cache = memoryCache;
        _options = options;
    }

    /// <summary>
    /// Lists the countries of a property for the current user through the shared report executor,
    /// turning its result into a success flag, message and data.
    /// </summary>
    public async Task<ListGoogleAnalyticsPropertyCountriesResponse> ListPropertyCountriesAsync(ListGoogleAnalyticsPropertyCountriesRequest request, CancellationToken cancellationToken)
    {
        string userId = PrincipalHelpers.GetUserId();
        // In OAuth mode a user id is required, so a missing one returns a translated failure
        // without calling the API.
        if (_options.GoogleServices.UseOAuth && string.IsNullOrWhiteSpace(userId))
        {
            return new ListGoogleAnalyticsPropertyCountriesResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.User.CannotGetUserId)
            };
        }
        // The executor receives the user id and email together with the country query and the key
        // of the localized failure message it can report.
        Result<IEnumerable<GoogleCountryModel>> result = await ExecuteGoogleAnalyticsReportAsync(new GoogleAnalyticsApiRequestBase
        {
            UserId = userId,
            Email = request.Email
        }, (BetaAnalyticsDataClient client, CancellationToken token) => GetCountriesAsync(request.PropertyId, client, token), () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetGoogleAnalyticsPropertyCountries, cancellationToken: cancellationToken);
        // Data falls back to an empty array, so callers get an empty list rather than null when
        // the lookup fails.
        return new ListGoogleAnalyticsPropertyCountriesResponse
        {
            IsSuccess = result.IsSuccess,
            Message = result.Message,
            Data = result.Data ?? Array.Empty<GoogleCountryModel>()
        };
    }
}
