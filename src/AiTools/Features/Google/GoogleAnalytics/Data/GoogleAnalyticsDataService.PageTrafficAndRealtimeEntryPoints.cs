/*
 * Each public method checks or normalizes its request and then passes a report delegate, a lambda
 * choosing the localized failure message and the token to a shared runner. That runner is either
 * ExecuteGoogleAnalyticsReportAsync, which does not cache, or ExecuteCachedReportAsync, which also
 * takes a key from _cacheKeyHelper and a lifetime in seconds. The runner supplies the client and token to the
 * delegate. The delegate calls a private overload, which builds a RunReportRequest, runs it
 * through RunReportAsync and maps each row into a model by dimension and metric position. A
 * request that fails a check returns a Result failure translated through _localizationService, and the API is never
 * contacted.
 */
using System.Globalization;
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Page views are not cached, so every call reaches the API. RowCount is the total the API
    /// reports for the whole query, so it can be larger than the number of rows returned when Limit
    /// or Offset page through the results.
    /// </summary>
    public async Task<Result<GetPageViewsApiResults>> GetPageViewsAsync(GetPageViewsApiRequest request, CancellationToken cancellationToken)
    {
        return await ExecuteGoogleAnalyticsReportAsync<GetPageViewsApiResults>(
            request,
            async (client, token) =>
            {
                // A client is passed here, so overload resolution picks the private
                // three-parameter method and not this public one. The tuple it returns is unpacked
                // into the result type.
                var (rowCount, rows) = await GetPageViewsAsync(
                    request,
                    client,
                    token);

                return new GetPageViewsApiResults
                {
                    RowCount = rowCount,
                    Rows = rows
                };
            },
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageViews,
            cancellationToken);
    }

    /// <summary>
    /// Works like GetPageViewsAsync and is also uncached, but the rows are grouped into weeks or
    /// months.
    /// </summary>
    public async Task<Result<GetPeriodicPageViewsApiResults>> GetPeriodicPageViewsAsync(GetPeriodicPageViewsApiRequest request, CancellationToken cancellationToken)
    {
        return await ExecuteGoogleAnalyticsReportAsync<GetPeriodicPageViewsApiResults>(
            request,
            async (client, token) =>
            {
                var (rowCount, rows) = await GetPeriodicPageViewsAsync(
                    request,
                    client,
                    token);

                return new GetPeriodicPageViewsApiResults
                {
                    RowCount = rowCount,
                    Rows = rows
                };
            },
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPeriodicPageViews,
            cancellationToken);
    }

    /// <summary>
    /// The "statistics" suffix keeps this key apart from the realtime traffic key built from the
    /// same request. The lifetime of 60 keeps realtime figures no more than a minute old. Nothing
    /// follows the runner call, so its task is returned directly instead of being awaited.
    /// </summary>
    public Task<Result<GetRealtimeStatisticsApiResults>> GetRealtimeStatisticsAsync(GetGoogleAnalyticsPropertyApiRequest request, CancellationToken cancellationToken)
    {
        string key = _cacheKeyHelper.CreateRealtimeCacheKey(request, "statistics");

        return ExecuteCachedReportAsync<GetRealtimeStatisticsApiResults>(
            request,
            key,
            (client, token) => GetRealtimeStatisticsAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRealtimeStatistics,
            cancellationToken,
            GoogleAnalyticsConstants.Realtime.CacheDurationSeconds);
    }

    /// <summary>
    /// Shares the realtime key builder with statistics but uses the "traffic" suffix, so the two
    /// reports never overwrite each other's cached value.
    /// </summary>
    public Task<Result<GetRealtimeTrafficApiResults>> GetRealtimeTrafficAsync(GetGoogleAnalyticsPropertyApiRequest request, CancellationToken cancellationToken)
    {
        string key = _cacheKeyHelper.CreateRealtimeCacheKey(request, "traffic");

        return ExecuteCachedReportAsync<GetRealtimeTrafficApiResults>(
            request,
            key,
            (client, token) => GetRealtimeTrafficAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRealtimeTraffic,
            cancellationToken,
            GoogleAnalyticsConstants.Realtime.CacheDurationSeconds);
    }

    /// <summary>
    /// The request is not checked before the key is built. The result is cached for 86400 seconds
    /// under that key.
    /// </summary>
    public async Task<Result<GetFirstUserSourcesApiResults>> GetFirstUserSourcesAsync(GetFirstUserSourcesApiRequest request, CancellationToken cancellationToken)
    {
        string key = _cacheKeyHelper.CreateFirstUserSourcesCacheKey(request);

        return await ExecuteCachedReportAsync<GetFirstUserSourcesApiResults>(
            request,
            key,
            (client, token) => GetFirstUserSourcesAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetFirstUserSources,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetTrafficAcquisitionTrendApiResults>> GetTrafficAcquisitionTrendAsync(GetTrafficAcquisitionTrendApiRequest request, CancellationToken cancellationToken)
    {
        // Spreading the ranges into a new collection means the emptiness check, the cache key and
        // the report all enumerate one materialized set. Note that the caller's request object is
        // modified in place.
        request.DateRanges = [
            .. request.DateRanges
        ];

        // Blank entries are dropped and case-insensitive duplicates are merged, keeping the first
        // spelling. For example, ["Organic", "organic", " "] becomes ["Organic"]. A null list
        // stays null and is rejected below.
        request.ChannelGroups = request
            .ChannelGroups?
            .Where(channelGroup => !string.IsNullOrWhiteSpace(channelGroup))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Rejects the request when no date range is left or when no channel group survives the
        // cleanup. For example, ["", "  "] leaves an empty list and returns the translated
        // failure.
        if (!request.DateRanges.Any() || request.ChannelGroups == null || !request.ChannelGroups.Any())
        {
            return Result<GetTrafficAcquisitionTrendApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisitionTrend));
        }

        // The key is built after normalization, so it reflects the cleaned channel list and not
        // the raw input.
        string key = _cacheKeyHelper.CreateTrafficAcquisitionTrendCacheKey(request);

        return await ExecuteCachedReportAsync<GetTrafficAcquisitionTrendApiResults>(
            request,
            key,
            (client, token) => GetTrafficAcquisitionTrendAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisitionTrend,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetTrafficAcquisitionConversionRateApiResults>> GetTrafficAcquisitionConversionRateAsync(GetTrafficAcquisitionConversionRateApiRequest request, CancellationToken cancellationToken)
    {
        request.DateRanges = [
            .. request.DateRanges
        ];

        // At least one date range is required. An empty set returns the translated failure before
        // any key is built or any call is made.
        if (!request.DateRanges.Any())
        {
            return Result<GetTrafficAcquisitionConversionRateApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisitionConversionRate));
        }

        string key = _cacheKeyHelper.CreateTrafficAcquisitionConversionRateCacheKey(request);

        return await ExecuteCachedReportAsync<GetTrafficAcquisitionConversionRateApiResults>(
            request,
            key,
            (client, token) => GetTrafficAcquisitionConversionRateAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisitionConversionRate,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetLandingPageOverviewApiResults>> GetLandingPageOverviewAsync(GetLandingPageOverviewApiRequest request, CancellationToken cancellationToken)
    {
        request.DateRanges = [
            .. request.DateRanges
        ];

        // Same rule as the conversion rate report: no date range means an immediate failure.
        if (!request.DateRanges.Any())
        {
            return Result<GetLandingPageOverviewApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetLandingPageOverview));
        }

        string key = _cacheKeyHelper.CreateLandingPageOverviewCacheKey(request);

        return await ExecuteCachedReportAsync<GetLandingPageOverviewApiResults>(
            request,
            key,
            (client, token) => GetLandingPageOverviewAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetLandingPageOverview,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetLandingPageOverviewTrendApiResults>> GetLandingPageOverviewTrendAsync(GetLandingPageOverviewTrendApiRequest request, CancellationToken cancellationToken)
    {
        // Unlike the overview, the trend request goes straight to key creation without any check
        // here.
        string key = _cacheKeyHelper.CreateLandingPageOverviewTrendCacheKey(request);

        return await ExecuteCachedReportAsync<GetLandingPageOverviewTrendApiResults>(
            request,
            key,
            (client, token) => GetLandingPageOverviewTrendAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetLandingPageOverviewTrend,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetLandingPagePerformanceApiResults>> GetLandingPagePerformanceAsync(GetLandingPagePerformanceApiRequest request, CancellationToken cancellationToken)
    {
        // Guards the paging values: a Limit of 0 or an Offset of -1 is rejected, while an Offset
        // of 0 is accepted as the start. This report is not cached.
        if (request.Limit <= 0 || request.Offset < 0)
        {
            return Result<GetLandingPagePerformanceApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetLandingPagePerformance));
        }

        return await ExecuteGoogleAnalyticsReportAsync<GetLandingPagePerformanceApiResults>(
            request,
            (client, token) => GetLandingPagePerformanceAsync(
                request,
                client,
                token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetLandingPagePerformance,
            cancellationToken);
    }

    public async Task<Result<GetPageTopEventsApiResults>> GetPageTopEventsAsync(GetPageTopEventsApiRequest request, CancellationToken cancellationToken)
    {
        // The single-range report needs a page path, a positive limit and a DateRange with both
        // dates filled in. Any gap returns the shared page insights failure message.
        if (string.IsNullOrWhiteSpace(request.PagePath) ||
            request.Limit <= 0 ||
            request.DateRange == null ||
            string.IsNullOrWhiteSpace(request.DateRange.StartDate) ||
            string.IsNullOrWhiteSpace(request.DateRange.EndDate))
        {
            return Result<GetPageTopEventsApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights));
        }

        string key = _cacheKeyHelper.CreatePageTopEventsCacheKey(request);

        return await ExecuteCachedReportAsync<GetPageTopEventsApiResults>(
            request,
            key,
            (client, token) => RunPageTopEventsSimpleAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.PageInsightsCacheDurationSeconds);
    }

    public async Task<Result<GetPageTopEventsApiResults>> GetPageTopEventsComparisonAsync(GetPageTopEventsComparisonApiRequest request, CancellationToken cancellationToken)
    {
        // The ranges are materialized once, so Count() below and the later steps see the same
        // items.
        request.DateRanges = [.. request.DateRanges];

        // The Any() check runs first, so Count() is never zero when the division happens. The
        // integer division caps the limit per range, so that the limit times the number of ranges
        // stays within 100000. For example, 3 ranges give 100000 / 3 = 33333, so a limit of 40000
        // is rejected, while 1 range allows up to 100000.
        if (string.IsNullOrWhiteSpace(request.PagePath) || request.Limit <= 0 || !request.DateRanges.Any() ||
            request.Limit > GoogleAnalyticsConstants.ReportLimits.MaxPivotCellsPerRequest / request.DateRanges.Count())
        {
            return Result<GetPageTopEventsApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights));
        }

        string key = _cacheKeyHelper.CreatePageTopEventsComparisonCacheKey(request);

        return await ExecuteCachedReportAsync<GetPageTopEventsApiResults>(
            request,
            key,
            (client, token) => RunPageTopEventsPivotAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.PageInsightsCacheDurationSeconds);
    }

    public async Task<Result<GetPageDeviceCategoriesApiResults>> GetPageDeviceCategoriesAsync(GetPageDeviceCategoriesApiRequest request, CancellationToken cancellationToken)
    {
        // Only the page path is checked. All other request values go unchecked into the key and
        // the report.
        if (string.IsNullOrWhiteSpace(request.PagePath))
        {
            return Result<GetPageDeviceCategoriesApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights));
        }

        string key = _cacheKeyHelper.CreatePageDeviceCategoriesCacheKey(request);

        return await ExecuteCachedReportAsync<GetPageDeviceCategoriesApiResults>(
            request,
            key,
            (client, token) => GetPageDeviceCategoriesAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetPageInsights,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.PageInsightsCacheDurationSeconds);
    }

    public async Task<Result<GetTrafficSourcesApiResults>> GetTrafficSourcesAsync(GetTrafficSourcesApiRequest request, CancellationToken cancellationToken)
    {
        // A limit of 0 or less is rejected before caching. The same guard opens the referrer and
        // search engine reports below.
        if (request.Limit <= 0)
        {
            return Result<GetTrafficSourcesApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficSources));
        }

        string key = _cacheKeyHelper.CreateTrafficSourcesCacheKey(request);

        return await ExecuteCachedReportAsync<GetTrafficSourcesApiResults>(
            request,
            key,
            (client, token) => GetTrafficSourcesAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficSources,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    /// <summary>
    /// The public name differs from the private GetTopReferrersAsync that the delegate calls, so
    /// overload resolution does not depend on the parameter list here.
    /// </summary>
    public async Task<Result<GetTopReferrersApiResults>> GetTrafficAcquisitionTopReferrersAsync(
        GetTopReferrersApiRequest request,
        CancellationToken cancellationToken)
    {
        if (request.Limit <= 0)
        {
            return Result<GetTopReferrersApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTopReferrers));
        }

        string key = _cacheKeyHelper.CreateTopReferrersCacheKey(request);

        return await ExecuteCachedReportAsync<GetTopReferrersApiResults>(
            request,
            key,
            (client, token) => GetTopReferrersAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTopReferrers,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetTopSearchEnginesApiResults>> GetTrafficAcquisitionTopSearchEnginesAsync(
        GetTopSearchEnginesApiRequest request,
        CancellationToken cancellationToken)
    {
        if (request.Limit <= 0)
        {
            return Result<GetTopSearchEnginesApiResults>.Failure(
                _localizationService.Translate(
                    () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTopSearchEngines));
        }

        string key = _cacheKeyHelper.CreateTopSearchEnginesCacheKey(request);

        return await ExecuteCachedReportAsync<GetTopSearchEnginesApiResults>(
            request,
            key,
            (client, token) => GetTopSearchEnginesAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTopSearchEngines,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    /// <summary>
    /// Asks for country name and id over a fixed start date through "today". The activeUsers metric
    /// is requested but only the two dimensions are read back.
    /// </summary>
    private async Task<IEnumerable<GoogleCountryModel>> GetCountriesAsync(string propertyId, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        RunReportRequest request = new()
        {
            Property = ToProperty(propertyId),
            Dimensions =
            {
                new Dimension { Name = "country" },
                new Dimension { Name = "countryId" }
            },
            Metrics =
            {
                new Metric { Name = "activeUsers" }
            },
            DateRanges =
            {
                new DateRange { StartDate = "2015-08-14", EndDate = "today" }
            }
        };

        // RunReportAsync can return null here. In that case the method falls through to an empty
        // list rather than a failure.
        var reply = await RunReportAsync(
            client,
            request,
            cancellationToken);

        if (reply != null)
        {
            // Index 0 is country and index 1 is countryId, matching the order in Dimensions.
            // Reordering the dimensions would swap Name and Id.
            return reply.Rows.Select(row => new GoogleCountryModel
            {
                Name = row.DimensionValues[0].Value,
                Id = row.DimensionValues[1].Value
            });
        }

        return [];
    }

    private async Task<(int RowCount, IEnumerable<PageViewsModel>)> GetPageViewsAsync(GetPageViewsApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // The order of Dimensions fixes the DimensionValues indexes read below: 0 hostName, 1
        // pagePath, 2 date. Results are sorted by host, then path, then date, with false passed to
        // the numeric order helper.
        RunReportRequest runRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = "hostName" },
                new Dimension { Name = "pagePath" },
                new Dimension { Name = "date" }
            },
            Metrics =
            {
                new Metric { Name = "screenPageViews" }
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            Limit = request.Limit,
            Offset = request.Offset,
            OrderBys =
            {
                CreateAlphanumericDimensionOrderBy("hostName"),
                CreateAlphanumericDimensionOrderBy("pagePath"),
                CreateNumericDimensionOrderBy("date", false)
            }
        };

        // DateRanges is a repeated field filled by Add, so the single range from the request is
        // appended after the initializer.
        runRequest.DateRanges.Add(request.DateRange);

        var reply = await RunReportAsync(
            client,
            runRequest,
            cancellationToken);

        if (reply != null)
        {
            // Rows.Select is lazy, so dates and views are parsed when the caller enumerates the
            // sequence. The views metric arrives as a string and is parsed with InvariantCulture,
            // so the server culture cannot change the decimal separator.
            return (
                reply.RowCount,
                reply.Rows.Select(row => new PageViewsModel
                {
                    HostName = row.DimensionValues[0].Value,
                    PagePath = row.DimensionValues[1].Value,
                    Date = GoogleAnalyticsDateTimeHelper.ParseOutputDate(row.DimensionValues[2].Value),
                    Views = decimal.Parse(row.MetricValues[0].Value, CultureInfo.InvariantCulture)
                })
            );
        }

        // A null reply gives a row count of zero and an empty sequence instead of a failure.
        return (0, []);
    }

    private async Task<(int RowCount, IEnumerable<PeriodicPageViewsModel>)> GetPeriodicPageViewsAsync(GetPeriodicPageViewsApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // The period dimension is chosen from PeriodType: isoYearIsoWeek for Weekly, and yearMonth
        // for every other value. The same choice must appear in OrderBys and in the row parsing,
        // or sorting and date ranges would disagree.
        RunReportRequest runRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = "hostName" },
                new Dimension { Name = "pagePath" },
                new Dimension { Name = request.PeriodType == GscPeriodType.Weekly ? "isoYearIsoWeek" : "yearMonth" },
            },
            Metrics =
            {
                new Metric { Name = "screenPageViews" }
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            Limit = request.Limit,
            Offset = request.Offset,
            OrderBys =
            {
                CreateAlphanumericDimensionOrderBy("hostName"),
                CreateAlphanumericDimensionOrderBy("pagePath"),
                CreateNumericDimensionOrderBy(request.PeriodType == GscPeriodType.Weekly ? "isoYearIsoWeek" : "yearMonth", false)
            }
        };

        // This Add overload appends every range from the request in one call, unlike the single
        // range added for plain page views.
        runRequest.DateRanges.Add(request.DateRanges);

        var reply = await RunReportAsync(
            client,
            runRequest,
            cancellationToken);

        if (reply != null)
        {
            return (
                reply.RowCount,
                reply.Rows.Select(row =>
                {
                    // The period value at index 2 is parsed as an integer and converted into a
                    // date span. For example, a yearMonth value of 202403 becomes the integer
                    // 202403 and goes to GetMonthRangeFromYearMonth. Its FromDate and ToDate
                    // become the row's StartDate and EndDate.
                    var period = request.PeriodType == GscPeriodType.Weekly
                        ? GetWeekRangeFromIsoYearIsoWeek(int.Parse(row.DimensionValues[2].Value))
                        : GetMonthRangeFromYearMonth(int.Parse(row.DimensionValues[2].Value));

                    return new PeriodicPageViewsModel
                    {
                        HostName = row.DimensionValues[0].Value,
                        PagePath = row.DimensionValues[1].Value,
                        StartDate = period.FromDate,
                        EndDate = period.ToDate,
                        Views = decimal.Parse(row.MetricValues[0].Value, CultureInfo.InvariantCulture)
                    };
                })
            );
        }

        // As with page views, a null reply returns zero and an empty sequence.
        return (0, []);
    }
}
