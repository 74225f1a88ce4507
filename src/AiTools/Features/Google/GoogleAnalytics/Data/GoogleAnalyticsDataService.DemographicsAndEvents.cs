/*
 * Answers the assistant's Google Analytics report requests for visitor demographics and event
 * activity. Each public method checks its request, returning a translated failure before any call
 * is made. It then hands a report delegate to ExecuteGoogleAnalyticsReportAsync, or to
 * ExecuteCachedReportAsync with a key from _cacheKeyHelper when the result is cached. The private Run methods
 * build RunReportRequest objects from shared filter, metric and order helpers, call
 * RunReportAsync, and map the rows into result items. The demographic trend report makes two calls
 * in sequence: the first picks the top values and the second fetches their per-period figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Analytics.Data.V1Beta;
using DateRange = Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.DateRange;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
    {
        /// <summary>
        /// Builds an OR of one AND pair per item, so a row matches when its sessionSource and
        /// sessionMedium both equal those of some item, compared case-sensitively.
        /// </summary>
        private static FilterExpression CreateSourceMediumFilter(IEnumerable<TrafficAcquisitionSourceMediumApiItem> sourceMediumItems)
        {
            return new FilterExpression
            {
                OrGroup = new FilterExpressionList
                {
                    Expressions =
            {
                sourceMediumItems.Select(item => new FilterExpression
                {
                    AndGroup = new FilterExpressionList
                    {
                        Expressions =
                        {
                            CreateStringDimensionFilter(
                                "sessionSource",
                                item.Source,
                                caseSensitive: true),
                            CreateStringDimensionFilter(
                                "sessionMedium",
                                item.Medium,
                                caseSensitive: true)
                        }
                    }
                })
            }
                }
            };
        }

        /// <summary>
        /// Matches sessionDefaultChannelGroup case-insensitively, so a channel group name differing
        /// only in letter case from the reported one still matches.
        /// </summary>
        private static FilterExpression CreateChannelGroupFilter(string channelGroup)
        {
            return CreateStringDimensionFilter(
                "sessionDefaultChannelGroup",
                channelGroup,
                caseSensitive: false);
        }

        /// <summary>
        /// Wraps a single string filter on one dimension; with no match type set it compares the
        /// whole value rather than a prefix or substring.
        /// </summary>
        private static FilterExpression CreateStringDimensionFilter(
            string dimension,
            string value,
            bool caseSensitive = false)
        {
            return new FilterExpression
            {
                Filter = new Filter
                {
                    FieldName = dimension,
                    StringFilter = new Filter.Types.StringFilter
                    {
                        Value = value,
                        CaseSensitive = caseSensitive
                    }
                }
            };
        }

        /// <summary>
        /// The Data API addresses a property by resource name, so a property ID of 123 becomes
        /// "properties/123".
        /// </summary>
        private static string ToProperty(string propertyId)
        {
            return "properties/" + propertyId;
        }

        /// <summary>
        /// Turns a yyyyww number into the Monday-to-Sunday dates of that ISO week, using the ISO
        /// rule that week 1 contains January 4.
        /// </summary>
        public static DateRange GetWeekRangeFromIsoYearIsoWeek(int yearWeek)
        {
            // Integer division and remainder split the packed number, so 202501 gives year 2025
            // and week 1.
            int year = yearWeek / 100;
            int week = yearWeek % 100;

            DateTime januaryFourth = new(year, 1, 4);
            // DayOfWeek counts from Sunday as 0, so adding 6 mod 7 gives days since Monday:
            // Saturday (6) gives 5 and Sunday (0) gives 6.
            int daysFromMonday = ((int)januaryFourth.DayOfWeek + 6) % 7;
            // For 2025, January 4 is a Saturday, so the first Monday is 5 days back, on 30
            // December 2024.
            DateTime firstMonday = januaryFourth.AddDays(-daysFromMonday);

            // Week 1 of 2025 therefore runs from 30 December 2024 to 5 January 2025, and each
            // later week adds 7 days to that start.
            DateTime weekStart = firstMonday.AddDays((week - 1) * 7);
            DateTime weekEnd = weekStart.AddDays(6);

            return new DateRange(weekStart, weekEnd);
        }

        /// <summary>
        /// Turns a yyyymm number into the first and last day of that month, so 202402 gives 1 to 29
        /// February 2024.
        /// </summary>
        public static DateRange GetMonthRangeFromYearMonth(int yearMonth)
        {
            int year = yearMonth / 100;
            int month = yearMonth % 100;

            DateTime monthStart = new(year, month, 1);
            // DaysInMonth accounts for leap years; a month outside 1 to 12 makes the DateTime
            // constructor throw instead of returning a range.
            int daysInMonth = DateTime.DaysInMonth(year, month);
            DateTime monthEnd = new DateTime(year, month, daysInMonth);

            return new DateRange(monthStart, monthEnd);
        }

        /// <summary>
        /// Not cached: every call reaches the Analytics API through
        /// ExecuteGoogleAnalyticsReportAsync.
        /// </summary>
        public async Task<Result<GetDemographicOverviewApiResults>> GetDemographicOverviewAsync(GetDemographicOverviewApiRequest request, CancellationToken cancellationToken)
        {
            // At least one date range is required, because the report request below takes its date
            // ranges directly from the request.
            if (request.DateRanges is null || !request.DateRanges.Any())
            {
                return Result<GetDemographicOverviewApiResults>.Failure(
                    _localizationService.Translate(
                        () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance));
            }

            return await ExecuteGoogleAnalyticsReportAsync(
                request,
                (client, token) => RunDemographicOverviewAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
                cancellationToken);
        }

        /// <summary>
        /// Passes the request straight to the report without validation or caching.
        /// </summary>
        public async Task<Result<GetDemographicOverviewTrendApiResults>> GetDemographicOverviewTrendAsync(
            GetDemographicOverviewTrendApiRequest request,
            CancellationToken cancellationToken)
        {
            return await ExecuteGoogleAnalyticsReportAsync(
                request,
                (client, token) => RunDemographicOverviewTrendAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
                cancellationToken);
        }

        public async Task<Result<GetDemographicTrendApiResults>> GetDemographicTrendAsync(
        GetDemographicTrendApiRequest request,
        CancellationToken cancellationToken)
        {
            // Dimension and metric must both be in the allowed demographic sets, and Limit must be
            // positive because it becomes the top-values limit of the first report.
            bool isValidRequest =
                IsValidDemographicRequest(request.Dimension, request.Metric) &&
                request.Limit > 0;

            if (!isValidRequest)
            {
                return Result<GetDemographicTrendApiResults>.Failure(
                    _localizationService.Translate(
                        () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance));
            }

            // The key is made from the request, so requests whose key fields match share one
            // cached result.
            string cacheKey = _cacheKeyHelper.CreateDemographicTrendCacheKey(request);

            return await ExecuteCachedReportAsync(
                request,
                cacheKey,
                (client, token) => RunDemographicTrendAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
                cancellationToken,
                GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
        }

        public async Task<Result<GetDemographicDistributionApiResults>> GetDemographicDistributionAsync(
            GetDemographicDistributionApiRequest request,
            CancellationToken cancellationToken)
        {
            // Uses the same dimension, metric and positive-limit check as the demographic trend
            // before caching.
            bool isValidRequest =
                IsValidDemographicRequest(request.Dimension, request.Metric) &&
                request.Limit > 0;

            if (!isValidRequest)
            {
                return Result<GetDemographicDistributionApiResults>.Failure(
                    _localizationService.Translate(
                        () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance));
            }

            string cacheKey = _cacheKeyHelper.CreateDemographicDistributionCacheKey(request);

            return await ExecuteCachedReportAsync(
                request,
                cacheKey,
                (client, token) => GetDemographicDistributionAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
                cancellationToken,
                GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
        }

        public async Task<Result<GetDemographicPerformanceApiResults>> GetDemographicPerformanceAsync(
            GetDemographicPerformanceApiRequest request,
            CancellationToken cancellationToken)
        {
            // Limit must fall in the range 1 to 20 inclusive; the metric is not checked here.
            if (!GoogleAnalyticsConstants.DemographicDimensions.All.Contains(request.Dimension) ||
                request.Limit < 1 ||
                request.Limit > GoogleAnalyticsConstants.Dashboard.MaxDemographicPerformanceLimit)
            {
                return Result<GetDemographicPerformanceApiResults>.Failure(
                    _localizationService.Translate(
                        () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance));
            }

            string cacheKey = _cacheKeyHelper.CreateDemographicPerformanceCacheKey(request);

            return await ExecuteCachedReportAsync(
                request,
                cacheKey,
                (client, token) => GetDemographicPerformanceAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
                cancellationToken,
                GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
        }

        /// <summary>
        /// Runs one report with the traffic performance metrics over every requested date range,
        /// filtered by data stream and country.
        /// </summary>
        private static async Task<GetDemographicOverviewApiResults> RunDemographicOverviewAsync(GetDemographicOverviewApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
        {
            Metric[] metrics = CreateTrafficPerformanceMetrics();

            RunReportRequest reportRequest = new()
            {
                Property = ToProperty(request.PropertyId),
                DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
                DateRanges = { request.DateRanges },
                Metrics = { metrics }
            };

            var response = await RunReportAsync(client, reportRequest, cancellationToken);

            // A missing currency code in the metadata becomes an empty string rather than null.
            return new GetDemographicOverviewApiResults
            {
                PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
                Items = response.Rows
                    .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= metrics.Length)
                    .Select(row =>
                    {
                        // Rows lacking a dimension value or any of the requested metrics are
                        // dropped above, so the indexing here and in
                        // PopulateTrafficOverviewMetrics stays in range.
                        var item = new DemographicOverviewApiItem
                        {
                            DateRangeName = row.DimensionValues[0].Value
                        };

                        PopulateTrafficOverviewMetrics(item, row);

                        return item;
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// Finds the top demographic values for the whole date range, then reports each of those
        /// values per week or month, filling periods with no data.
        /// </summary>
        private static async Task<GetDemographicTrendApiResults> RunDemographicTrendAsync(
        GetDemographicTrendApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
        {
            // The period dimension depends on PeriodType, so a monthly request uses the same code
            // path as a weekly one.
            string weeklyPeriodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
            string demographicDimension = GoogleAnalyticsConstants.DemographicDimensions.ToGoogleDimension(request.Dimension);

            // The first report ranks values by the chosen metric, highest first, with ties broken
            // alphabetically, and keeps only Limit rows.
            RunReportRequest topDemographicRequest = new()
            {
                Property = ToProperty(request.PropertyId),
                Dimensions =
        {
            new Dimension
            {
                Name = demographicDimension
            }
        },
                DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
                DateRanges = { request.DateRange },
                Metrics =
        {
            CreateDemographicMetric(request.Metric)
        },
                Limit = request.Limit,
                OrderBys =
        {
            CreateMetricOrderBy(request.Metric, desc: true),
            CreateDimensionOrderBy(demographicDimension, desc: false)
        }
            };

            RunReportResponse topDemographicReport =
                await RunReportAsync(client, topDemographicRequest, cancellationToken);

            // Values are deduplicated ignoring case because the in-list filter of the second
            // report also matches ignoring case.
            List<string> demographicValues =
                topDemographicReport.Rows
                    .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                    .Select(row => row.DimensionValues[0].Value)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

            // With no top values there is nothing to filter on, so the second call is skipped and
            // only the first report's quota is returned.
            if (demographicValues.Count == 0)
            {
                return new GetDemographicTrendApiResults
                {
                    PropertyQuota = ToPropertyQuota(topDemographicReport.PropertyQuota),
                    Dimension = request.Dimension,
                    Metric = request.Metric,
                    PeriodType = request.PeriodType,
                    Items = []
                };
            }

            // The second report restricts rows to the chosen values and asks for up to 250000 rows
            // so that every value-period pair of a long range fits in one response.
            RunReportRequest trendRequest = new()
            {
                Property = ToProperty(request.PropertyId),
                Dimensions =
        {
            new Dimension
            {
                // The order of these two dimensions fixes the row layout: DimensionValues[0] is
                // the demographic value and DimensionValues[1] is the period key.
                Name = demographicDimension
            },
            new Dimension
            {
                Name = weeklyPeriodDimension
            }
        },
                DimensionFilter = CombineDimensionFilters(
                    CreateDimensionFilter(request.DataStreamId, request.CountryId),
                    CreateDimensionInListFilter(
                        demographicDimension,
                        demographicValues)),
                DateRanges = { request.DateRange },
                Metrics =
        {
            CreateDemographicMetric(request.Metric)
        },
                Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows,
                OrderBys =
        {
            CreateDimensionOrderBy(demographicDimension, desc: false),
            CreateNumericDimensionOrderBy(weeklyPeriodDimension, desc: false)
        }
            };

            // The ordering by value and then numeric period keeps each value's periods in
            // chronological order.
            RunReportResponse trendReport = await RunReportAsync(client, trendRequest, cancellationToken);

            // Quota figures from both calls are merged because the result stands for two API
            // requests.
            GetDemographicTrendApiResults result = new()
            {
                PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(
                    ToPropertyQuota(topDemographicReport.PropertyQuota),
                    ToPropertyQuota(trendReport.PropertyQuota)),
                Dimension = request.Dimension,
                Metric = request.Metric,
                PeriodType = request.PeriodType,
                Items = GoogleAnalyticsPeriodHelper.FillMissingEntityPeriods<string, DemographicTrendApiItem, string>(
                    request.DateRange.StartDate,
                    request.DateRange.EndDate,
                    request.PeriodType,
                    demographicValues,
                    dimensionValue => dimensionValue,
                    trendReport.Rows
                        .Where(row => row.DimensionValues.Count > 1 && row.MetricValues.Count > 0)
                        .Select(row => new DemographicTrendApiItem
                        {
                            DateRange = GetTrendDateRange(row.DimensionValues[1].Value, request.PeriodType),
                            Date = GetTrendStartDate(row.DimensionValues[1].Value, request.PeriodType),
                            DimensionValue = row.DimensionValues[0].Value,
                            Value = ParseDecimalMetric(row.MetricValues[0].Value)
                        }),
                    item => item.DimensionValue,
                    item => item.Date,
                    (dimensionValue, period) => new DemographicTrendApiItem
                    {
                        DateRange = period,
                        Date = period.FromDate,
                        DimensionValue = dimensionValue
                    })
            };

            // FillMissingEntityPeriods receives every top value and the whole range, so a value
            // absent in a period gets a placeholder item with its date range and value name but no
            // Value set.
            return result;
        }

        /// <summary>
        /// Produces one row of traffic overview metrics per week or month, adding empty rows for
        /// periods that returned nothing.
        /// </summary>
        private static async Task<GetDemographicOverviewTrendApiResults> RunDemographicOverviewTrendAsync(
        GetDemographicOverviewTrendApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
        {
            string weeklyPeriodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
            Metric[] metrics = CreateTrafficPerformanceMetrics();

            // There is only the period dimension, so each row sums every visitor in that period
            // under the data stream and country filter.
            RunReportRequest trendRequest = new()
            {
                Property = ToProperty(request.PropertyId),
                Dimensions =
        {
            new Dimension
            {
                Name = weeklyPeriodDimension
            }
        },
                DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
                DateRanges = { request.DateRange },
                Metrics = { metrics },
                OrderBys =
        {
            CreateNumericDimensionOrderBy(weeklyPeriodDimension, desc: false)
        }
            };

            RunReportResponse trendReport = await RunReportAsync(client, trendRequest, cancellationToken);

            // FillMissingPeriods matches report items to periods by Date and creates an item for
            // each period in the range that has none.
            return new GetDemographicOverviewTrendApiResults
            {
                PropertyQuota = ToPropertyQuota(trendReport.PropertyQuota),
                Items = GoogleAnalyticsPeriodHelper.FillMissingPeriods(
                    request.DateRange.StartDate,
                    request.DateRange.EndDate,
                    request.PeriodType,
                    trendReport.Rows
                        .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= metrics.Length)
                        .Select(row =>
                        {
                            // The period key is parsed twice, once into the range and once into
                            // its start date, and the start date is what matches an item to its
                            // period.
                            var item = new DemographicOverviewTrendApiItem
                            {
                                DateRange = GetTrendDateRange(
                                    row.DimensionValues[0].Value,
                                    request.PeriodType),
                                Date = GetTrendStartDate(
                                    row.DimensionValues[0].Value,
                                    request.PeriodType)
                            };

                            PopulateTrafficOverviewMetrics(item, row);

                            return item;
                        }),
                    item => item.Date,
                    period => new DemographicOverviewTrendApiItem
                    {
                        DateRange = period,
                        Date = period.FromDate
                    })
            };
        }

        /// <summary>
        /// averageEngagementTimePerSession is computed as a custom metric expression from
        /// userEngagementDuration and sessions; any other name is requested as is.
        /// </summary>
        private static Metric CreateDemographicMetric(string metric)
        {
            if (metric == "averageEngagementTimePerSession")
            {
                return new Metric
                {
                    Name = metric,
                    Expression = "userEngagementDuration/sessions"
                };
            }

            return new Metric
            {
                Name = metric
            };
        }

        /// <summary>
        /// Both checks use the Contains of the constant collections, so any case rule comes from
        /// those collections.
        /// </summary>
        private static bool IsValidDemographicRequest(string dimension, string metric)
        {
            return
                GoogleAnalyticsConstants.DemographicDimensions.All.Contains(dimension) &&
                GoogleAnalyticsConstants.Metrics.DemographicMetricFields.Contains(metric);
        }

        /// <summary>
        /// Builds a filter that keeps rows whose dimension equals any of the values, ignoring case.
        /// </summary>
        private static FilterExpression CreateDimensionInListFilter(
            string dimension,
            IEnumerable<string> values)
        {
            Filter.Types.InListFilter inListFilter = new()
            {
                CaseSensitive = false
            };

            // The values are copied into the filter's repeated field; an empty sequence leaves
            // that field empty.
            inListFilter.Values.AddRange(values);

            return new FilterExpression
            {
                Filter = new Filter
                {
                    FieldName = dimension,
                    InListFilter = inListFilter
                }
            };
        }

        /// <summary>
        /// Event overview results are cached; the three-argument overload with the client runs the
        /// report.
        /// </summary>
        public async Task<Result<GetEventOverviewApiResults>> GetEventOverviewAsync(GetEventOverviewApiRequest request, CancellationToken cancellationToken)
        {
            // The date ranges are materialised once, so the emptiness check, the cache key and the
            // report all work from the same list.
            request.DateRanges = request.DateRanges.ToList();

            if (!request.DateRanges.Any())
            {
                return Result<GetEventOverviewApiResults>.Failure(
                    _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetEventOverview));
            }

            // The key is built after the list is materialised, so it is derived from those same
            // date ranges.
            string cacheKey = _cacheKeyHelper.CreateEventOverviewCacheKey(request);

            return await ExecuteCachedReportAsync(
                request,
                cacheKey,
                (client, token) => GetEventOverviewAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetEventOverview,
                cancellationToken,
                GoogleAnalyticsConstants.DataApi.CacheDurationSeconds
            );
        }

        /// <summary>
        /// Goes straight to the cached report without checking the request.
        /// </summary>
        public async Task<Result<GetEventOverviewTrendApiResults>> GetEventOverviewTrendAsync(GetEventOverviewTrendApiRequest request, CancellationToken cancellationToken)
        {
            string cacheKey = _cacheKeyHelper.CreateEventOverviewTrendCacheKey(request);

            return await ExecuteCachedReportAsync(
                request,
                cacheKey,
                (client, token) => GetEventOverviewTrendAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetEventOverviewTrend,
                cancellationToken,
                GoogleAnalyticsConstants.DataApi.CacheDurationSeconds
            );
        }

        /// <summary>
        /// Not cached; a Limit of zero or less fails before any report call.
        /// </summary>
        public async Task<Result<GetEventPerformanceApiResults>> GetEventPerformanceAsync(GetEventPerformanceApiRequest request, CancellationToken cancellationToken)
        {
            if (request.Limit <= 0)
            {
                return Result<GetEventPerformanceApiResults>.Failure(
                    _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetEventPerformance));
            }

            return await ExecuteGoogleAnalyticsReportAsync(
                request,
                (client, token) => GetEventPerformanceAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetEventPerformance,
                cancellationToken);
        }

        /// <summary>
        /// Breaks one named event down by a chosen dimension, with paging through Offset and Limit.
        /// </summary>
        public async Task<Result<GetEventBreakdownApiResults>> GetEventBreakdownAsync(GetEventBreakdownApiRequest request, CancellationToken cancellationToken)
        {
            // The event name must not be blank, the dimension must match an allowed breakdown
            // dimension exactly, including case, the offset must not be negative and the limit
            // must be positive.
            bool isValidRequest =
                !string.IsNullOrWhiteSpace(request.EventName) &&
                GoogleAnalyticsConstants.Dimensions.EventBreakdownDimensions.Contains(
                    request.Dimension,
                    StringComparer.Ordinal) &&
                request.Offset >= 0 &&
                request.Limit > 0;

            if (!isValidRequest)
            {
                return Result<GetEventBreakdownApiResults>.Failure(
                    _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetEventBreakdown));
            }

            // Only requests that pass the checks above get a cache key, so invalid requests never
            // reach the cache.
            string cacheKey = _cacheKeyHelper.CreateEventBreakdownCacheKey(request);

            return await ExecuteCachedReportAsync(
                request,
                cacheKey,
                (client, token) => GetEventBreakdownAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetEventBreakdown,
                cancellationToken,
                GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
        }

        /// <summary>
        /// Cached for a day like the other event reports; only Limit is checked before the report
        /// runs.
        /// </summary>
        public async Task<Result<GetKeyEventContributionApiResults>> GetKeyEventContributionAsync(GetKeyEventContributionApiRequest request, CancellationToken cancellationToken)
        {
            if (request.Limit <= 0)
            {
                return Result<GetKeyEventContributionApiResults>.Failure(_localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetKeyEventContribution));
            }

            // The cache key comes from the request after the limit check, so every cached key
            // belongs to a request with a positive limit.
            string cacheKey = _cacheKeyHelper.CreateKeyEventContributionCacheKey(request);

            return await ExecuteCachedReportAsync(
                request,
                cacheKey,
                (client, token) => GetKeyEventContributionAsync(request, client, token),
                () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetKeyEventContribution,
                cancellationToken,
                GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
        }
    }
}
