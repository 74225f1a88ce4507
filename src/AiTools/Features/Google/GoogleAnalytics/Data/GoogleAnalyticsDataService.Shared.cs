/*
 * The shared pieces the other parts of the class call: the report executor that picks the
 * credential (the user's OAuth connection or a configured service account) and turns Data API
 * errors into results or quota exceptions, the traffic metric set with its positional readers,
 * the filter and order-by builders, the traffic trend runner, and the campaign cost ratios.
 */
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer.Logging;
using Google.Analytics.Data.V1Beta;
using Grpc.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService
{
    /// <summary>
    /// Runs a report with the credential the request names. With OAuth the request's user must own
    /// a connection for its email; otherwise the email must be a configured service account. A
    /// missing credential, a permission error or any other API failure becomes a failed result
    /// with a translated message. ResourceExhausted is not a failure of this report but of the
    /// property's quota, so it is thrown as a quota exception that the exception filters answer
    /// with 503 (concurrent requests, already retried by the throttle) or 429 (tokens used up).
    /// onSuccess runs only for a successful report, before the result is returned.
    /// </summary>
    private async Task<Result<T>> ExecuteGoogleAnalyticsReportAsync<T>(
        GoogleAnalyticsApiRequestBase request,
        Func<BetaAnalyticsDataClient, CancellationToken, Task<T>> operation,
        Expression<Func<string>> failureMessage,
        CancellationToken cancellationToken = default,
        Action<T>? onSuccess = null)
    {
        T data;
        try
        {
            if (_options.GoogleServices.UseOAuth)
            {
                if (GoogleUserIdHelper.IsRequired(true, request.UserId))
                {
                    return Result<T>.Failure(_localizationService.Translate(() => LocalizationResources.User.CannotGetUserId));
                }

                var connection = await _connectionLoader.GetAsync(request.UserId, request.Email, cancellationToken);
                if (connection is null)
                {
                    return Result<T>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleConnectionNotFound));
                }

                data = await ExecuteUsingOAuthAsync(connection, operation, cancellationToken);
            }
            else
            {
                var clientEmail = _serviceAccountLoader.GetClientEmails()
                    .FirstOrDefault(email => string.Equals(email, request.Email, StringComparison.OrdinalIgnoreCase));
                if (clientEmail is null)
                {
                    return Result<T>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleServiceAccountNotFound));
                }

                data = await ExecuteUsingServiceAccountAsync(clientEmail, operation, cancellationToken);
            }
        }
        catch (RpcException exception) when (exception.StatusCode == StatusCode.ResourceExhausted)
        {
            if (GoogleAnalyticsQuotaErrorClassifier.IsConcurrentRequestLimit(exception))
            {
                throw new GoogleAnalyticsConcurrentRequestLimitException(exception.Status.Detail, exception, skipExceptionFilterLogging: true);
            }

            throw new GoogleAnalyticsPropertyQuotaExceededException(
                _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalyticsPropertyQuotaExceeded),
                exception,
                skipExceptionFilterLogging: true);
        }
        catch (RpcException exception) when (exception.StatusCode == StatusCode.PermissionDenied)
        {
            Logger.Log(Level.Error, exception.Message, exception);
            return Result<T>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.NotAuthorizedMessage));
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Log(Level.Error, exception.Message, exception);
            return Result<T>.Failure(_localizationService.Translate(failureMessage));
        }

        onSuccess?.Invoke(data);
        return Result<T>.Success(data);
    }

    /// <summary>
    /// The traffic metric set, sessions first (the totals row's first value is read as the session
    /// total). PopulateTrafficOverviewMetrics reads the values by these positions, so the order is
    /// a contract. averageEngagementTimePerSession is the expression userEngagementDuration/sessions.
    /// </summary>
    private static Metric[] CreateTrafficPerformanceMetrics()
    {
        return
        [
            new Metric { Name = "sessions" },
            new Metric { Name = "totalUsers" },
            new Metric { Name = "activeUsers" },
            new Metric { Name = "engagedSessions" },
            new Metric { Name = "sessionKeyEventRate" },
            new Metric { Name = "averageSessionDuration" },
            new Metric { Name = "averageEngagementTimePerSession", Expression = "userEngagementDuration/sessions" },
            new Metric { Name = "bounceRate" },
            new Metric { Name = "newUsers" },
            new Metric { Name = "keyEvents" },
            new Metric { Name = "purchaseRevenue" },
            new Metric { Name = "totalRevenue" },
            new Metric { Name = "engagementRate" },
            new Metric { Name = "eventCount" },
            new Metric { Name = "eventCountPerUser" },
            new Metric { Name = "userKeyEventRate" },
            new Metric { Name = "eventValue" }
        ];
    }

    /// <summary>
    /// Reads a row built from CreateTrafficPerformanceMetrics by position. A value missing from a
    /// short row reads as zero.
    /// </summary>
    private static void PopulateTrafficOverviewMetrics(TrafficOverviewMetricsApiModel item, Row row)
    {
        string? Value(int index) => index < row.MetricValues.Count ? row.MetricValues[index].Value : null;

        item.Sessions = ParseIntMetric(Value(0));
        item.TotalUsers = ParseIntMetric(Value(1));
        item.ActiveUsers = ParseIntMetric(Value(2));
        item.EngagedSessions = ParseIntMetric(Value(3));
        item.SessionKeyEventRate = ParseDecimalMetric(Value(4));
        item.AverageSessionDuration = ParseDecimalMetric(Value(5));
        item.AverageEngagementTimePerSession = ParseDecimalMetric(Value(6));
        item.BounceRate = ParseDecimalMetric(Value(7));
        item.NewUsers = ParseIntMetric(Value(8));
        item.KeyEvents = ParseIntMetric(Value(9));
        item.PurchaseRevenue = ParseDecimalMetric(Value(10));
        item.TotalRevenue = ParseDecimalMetric(Value(11));
        item.EngagementRate = ParseDecimalMetric(Value(12));
        item.EventCount = ParseIntMetric(Value(13));
        item.EventCountPerUser = ParseDecimalMetric(Value(14));
        item.UserKeyEventRate = ParseDecimalMetric(Value(15));
        item.EventValue = ParseDecimalMetric(Value(16));
    }

    /// <summary>
    /// Performance rows carry the same metric set as overview rows.
    /// </summary>
    private static void PopulateTrafficPerformanceMetrics(TrafficPerformanceMetricsApiModel item, Row row)
        => PopulateTrafficOverviewMetrics(item, row);

    /// <summary>
    /// Orders by a dimension's numeric value, so period values such as "202410" and "20249" sort by
    /// size rather than by text.
    /// </summary>
    private static OrderBy CreateNumericDimensionOrderBy(string dimensionName, bool desc = false)
    {
        return new OrderBy
        {
            Desc = desc,
            Dimension = new OrderBy.Types.DimensionOrderBy
            {
                DimensionName = dimensionName,
                OrderType = OrderBy.Types.DimensionOrderBy.Types.OrderType.Numeric
            }
        };
    }

    private static OrderBy CreateAlphanumericDimensionOrderBy(string dimensionName, bool desc = false)
        => CreateDimensionOrderBy(dimensionName, desc);

    /// <summary>
    /// Case-insensitive substring match on one dimension.
    /// </summary>
    private static FilterExpression CreateContainsDimensionFilter(string dimension, string text)
    {
        return new FilterExpression
        {
            Filter = new Filter
            {
                FieldName = dimension,
                StringFilter = new Filter.Types.StringFilter
                {
                    Value = text,
                    MatchType = Filter.Types.StringFilter.Types.MatchType.Contains,
                    CaseSensitive = false
                }
            }
        };
    }

    /// <summary>
    /// No filter for blank search text; otherwise the trimmed text must occur in the landing page.
    /// </summary>
    private static FilterExpression? CreateLandingPageSearchFilter(string? searchText)
        => string.IsNullOrWhiteSpace(searchText) ? null : CreateContainsDimensionFilter("landingPage", searchText.Trim());

    /// <summary>
    /// One report over the given date ranges, broken down by the given dimensions, then the period
    /// dimension of the period type, then dateRange (so rows of several ranges stay apart), limited
    /// to the stream, country and channel groups, and to the additional filter when one is given.
    /// Rows come in period order, then dimension order.
    /// </summary>
    private static Task<RunReportResponse> RunTrafficTrendReportAsync(
        string propertyId,
        string dataStreamId,
        string countryId,
        IEnumerable<DateRange> dateRanges,
        GscPeriodType periodType,
        IEnumerable<string> dimensions,
        IEnumerable<Metric> metrics,
        IEnumerable<string>? channelGroups,
        FilterExpression? additionalFilter,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(periodType);
        var breakdown = dimensions.ToList();
        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(propertyId),
            DimensionFilter = CombineDimensionFilters(CreateTrafficDimensionFilter(dataStreamId, countryId, channelGroups), additionalFilter),
            DateRanges = { dateRanges },
            Metrics = { metrics }
        };
        reportRequest.Dimensions.AddRange(breakdown.Append(periodDimension).Append(DateRangeDimensionName).Select(name => new Dimension { Name = name }));
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension));
        reportRequest.OrderBys.AddRange(breakdown.Select(name => CreateDimensionOrderBy(name)));

        return RunReportAsync(client, reportRequest, cancellationToken);
    }

    /// <summary>
    /// Spend per key event; none when there were no key events.
    /// </summary>
    private static decimal? CalculateCostPerKeyEvent(decimal adSpend, decimal keyEvents)
        => keyEvents == 0 ? null : adSpend / keyEvents;

    /// <summary>
    /// Return on ad spend: purchase revenue per unit of spend; none when nothing was spent.
    /// </summary>
    private static decimal? CalculateRoas(decimal purchaseRevenue, decimal adSpend)
        => adSpend == 0 ? null : purchaseRevenue / adSpend;

    /// <summary>
    /// Referral traffic by source: sessions of the Referral channel group per sessionSource, the
    /// busiest first, with the Referral session total.
    /// </summary>
    private static async Task<GetTopReferrersApiResults> GetTopReferrersAsync(
        GetTopReferrersApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var response = await RunChannelSourcesReportAsync(request, request.DateRange, request.Limit, "Referral", client, cancellationToken);
        return new GetTopReferrersApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            TotalReferralSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Referrers = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new TopReferrerApiItem { Source = row.DimensionValues[0].Value, Sessions = ParseIntMetric(row.MetricValues[0].Value) })
                .ToList()
        };
    }

    /// <summary>
    /// Organic search traffic by search engine (sessionSource of the Organic Search channel group).
    /// </summary>
    private static async Task<GetTopSearchEnginesApiResults> GetTopSearchEnginesAsync(
        GetTopSearchEnginesApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var response = await RunChannelSourcesReportAsync(request, request.DateRange, request.Limit, "Organic Search", client, cancellationToken);
        return new GetTopSearchEnginesApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            TotalOrganicSearchSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            SearchEngines = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new TopSearchEngineApiItem { Source = row.DimensionValues[0].Value, Sessions = ParseIntMetric(row.MetricValues[0].Value) })
                .ToList()
        };
    }

    private static Task<RunReportResponse> RunChannelSourcesReportAsync(
        GetGoogleAnalyticsPropertyApiRequest request, DateRange dateRange, int limit, string channelGroup, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = "sessionSource" } },
            Metrics = { new Metric { Name = "sessions" } },
            DimensionFilter = CreateTrafficDimensionFilter(request.DataStreamId, request.CountryId, [channelGroup]),
            DateRanges = { dateRange },
            MetricAggregations = { MetricAggregation.Total },
            Limit = limit
        };
        reportRequest.OrderBys.Add(CreateMetricOrderBy("sessions", desc: true));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionSource"));

        return RunReportAsync(client, reportRequest, cancellationToken);
    }

    /// <summary>
    /// Users by the source of their first visit (firstUserSource), the largest first, with the
    /// share of users who scrolled, the key events per user and the engagement time per user.
    /// </summary>
    private static async Task<GetFirstUserSourcesApiResults> GetFirstUserSourcesAsync(
        GetFirstUserSourcesApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = "firstUserSource" } },
            Metrics =
            {
                new Metric { Name = "activeUsers" },
                new Metric { Name = "newUsers" },
                new Metric { Name = "scrolledUsers" },
                new Metric { Name = "keyEvents" },
                new Metric { Name = "userKeyEventRate" },
                new Metric { Name = "userEngagementDuration" }
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange }
        };
        reportRequest.OrderBys.Add(CreateMetricOrderBy("activeUsers", desc: true));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("firstUserSource"));

        var response = await RunReportAsync(client, reportRequest, cancellationToken);
        return new GetFirstUserSourcesApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Sources = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= 6)
                .Select(row =>
                {
                    var activeUsers = ParseIntMetric(row.MetricValues[0].Value);
                    var scrolledUsers = ParseIntMetric(row.MetricValues[2].Value);
                    return new FirstUserSourceModel
                    {
                        Source = row.DimensionValues[0].Value,
                        ActiveUsers = activeUsers,
                        NewUsers = ParseIntMetric(row.MetricValues[1].Value),
                        ScrolledUsers = scrolledUsers,
                        ScrollRate = activeUsers == 0 ? 0 : (decimal)scrolledUsers / activeUsers,
                        KeyEvents = ParseIntMetric(row.MetricValues[3].Value),
                        UserKeyEventRate = ParseDecimalMetric(row.MetricValues[4].Value),
                        AverageEngagementDurationSeconds = activeUsers == 0 ? 0 : ParseDecimalMetric(row.MetricValues[5].Value) / activeUsers
                    };
                })
                .ToList()
        };
    }
}
