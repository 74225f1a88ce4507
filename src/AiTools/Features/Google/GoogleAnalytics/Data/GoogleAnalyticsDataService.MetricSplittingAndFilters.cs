/*
 * Splits an analytics report request whose metric list is too long into several requests, runs
 * them against a data client, and folds the partial responses back into one report. SplitMetrics
 * spreads the metrics over the requests and repeats the metrics named in order-bys or metric
 * filters in every one of them. GetMetricFilterFieldNames supplies those filter field names.
 * MergeRunReportResponses and MergeRows join the partial rows by their dimension values, and the
 * quota helpers combine the quota figures of all parts. The remaining helpers build the stream,
 * country, page path and channel group filters and the sort order that the report requests use.
 */
using System.Collections.Frozen;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;
using EPiServer.Logging;
using Google.Analytics.Data.V1Beta;
using Grpc.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Builds a client from the connection's access token and runs the operation with it. An
    /// Unauthenticated error is caught only while retry is true, and the recursive call passes
    /// retry false, so the method runs the operation at most twice.
    /// </summary>
    private async Task<T> ExecuteUsingOAuthAsync<T>(
        GoogleConnection connection,
        Func<BetaAnalyticsDataClient, CancellationToken, Task<T>> operation,
        CancellationToken cancellationToken,
        bool retry = true
    )
    {
        try
        {
            var client = await _dataServiceFactory.CreateFromAccessTokenAsync(connection.AccessToken, cancellationToken);

            return await operation(client, cancellationToken);
        }
        catch (RpcException exception) when (retry && exception.StatusCode == StatusCode.Unauthenticated)
        {
            Logger.Log(Level.Critical, exception.Message);
            var hasValidToken = await _connectionService.RefreshConnectionAsync(connection, cancellationToken);
            if (!string.IsNullOrWhiteSpace(hasValidToken))
            {
                throw;
            }

            return await ExecuteUsingOAuthAsync(connection, operation, cancellationToken, retry: false);
        }
    }

    /// <summary>
    /// Takes the same operation shape as the access-token path but has no catch or retry, so any
    /// RpcException goes straight to the caller.
    /// </summary>
    private async Task<T> ExecuteUsingServiceAccountAsync<T>(
        string clientEmail,
        Func<BetaAnalyticsDataClient, CancellationToken, Task<T>> operation,
        CancellationToken cancellationToken
    )
    {
        var client = await _dataServiceFactory.CreateFromServiceAccountAsync(clientEmail, cancellationToken);

        return await operation(client, cancellationToken);
    }

    /// <summary>
    /// Returns one metric list per request, and each list is the required metrics followed by a
    /// slice of the rest. For example, with 20 metrics, 2 required names that are among them and a
    /// maximum of 10, there are 18 other metrics and 8 free slots, which gives 3 requests carrying
    /// 8, 8 and 2 other metrics. If no metric is left after removing the required ones, the list is
    /// empty even when required metrics exist.
    /// </summary>
    private static List<List<Metric>> SplitMetrics(
        IEnumerable<Metric> metrics,
        IEnumerable<string> requiredMetricNames,
        int maxMetricsPerRequest
    )
    {
        var sourceMetrics = metrics.ToList();
        var requiredNames = requiredMetricNames.ToHashSet(StringComparer.Ordinal);
        // ToDictionary throws on a duplicate metric name, so names in the input must be unique.
        var metricsByName = sourceMetrics.ToDictionary(metric => metric.Name, StringComparer.Ordinal);
        // A required name that is not among the requested metrics is added as an invisible metric,
        // so the request can still sort or filter by it. The order of these metrics is the order
        // in which the hash set yields them.
        var requiredMetrics = requiredNames.Select(metricName =>
                metricsByName.TryGetValue(metricName, out var metric)
                    ? metric
                    : new Metric { Name = metricName, Invisible = true }
            )
            .ToList();
        var pageMetrics = sourceMetrics.Where(metric => !requiredNames.Contains(metric.Name)).ToList();
        var pageMetricSlots = maxMetricsPerRequest - requiredMetrics.Count;
        // The check runs only when other metrics exist, so the loop below never advances by zero
        // or a negative step.
        if (pageMetrics.Count > 0 && pageMetricSlots <= 0)
        {
            throw new InvalidOperationException(
                "Automatic metric splitting cannot reserve all metric slots for order-by or metric-filter fields."
            );
        }

        var metricRequests = new List<List<Metric>>();
        for (var offset = 0; offset < pageMetrics.Count; offset += pageMetricSlots)
        {
            // Each request gets its own copy of the required list, so the later AddRange never
            // changes another request's list.
            var metricsForRequest = new List<Metric>(requiredMetrics);
            metricsForRequest.AddRange(pageMetrics.Skip(offset).Take(pageMetricSlots));
            metricRequests.Add(metricsForRequest);
        }

        return metricRequests;
    }

    /// <summary>
    /// Walks a filter tree depth-first and yields every non-blank field name from the leaf filters
    /// under and-groups, or-groups and the not-expression. The same name can be yielded more than
    /// once. A null expression, including a missing not-expression, yields nothing, which is what
    /// ends the recursion.
    /// </summary>
    private static IEnumerable<string> GetMetricFilterFieldNames(FilterExpression expression)
    {
        if (expression is null)
        {
            yield break;
        }

        if (expression.Filter is not null && !string.IsNullOrWhiteSpace(expression.Filter.FieldName))
        {
            yield return expression.Filter.FieldName;
        }

        if (expression.AndGroup is not null)
        {
            foreach (var groupedExpression in expression.AndGroup.Expressions)
            {
                foreach (var fieldName in GetMetricFilterFieldNames(groupedExpression))
                {
                    yield return fieldName;
                }
            }
        }

        if (expression.OrGroup is not null)
        {
            foreach (var groupedExpression in expression.OrGroup.Expressions)
            {
                foreach (var fieldName in GetMetricFilterFieldNames(groupedExpression))
                {
                    yield return fieldName;
                }
            }
        }

        foreach (var fieldName in GetMetricFilterFieldNames(expression.NotExpression))
        {
            yield return fieldName;
        }
    }

    /// <summary>
    /// Expects at least one response, because responses[0] throws on an empty list. The merged
    /// metric headers follow the order of requestedMetricNames, and each one is cloned from the
    /// first response that has a header of that name. First throws if a requested name is missing
    /// from every response, and the ToDictionary below throws if a name is requested twice.
    /// </summary>
    private static RunReportResponse MergeRunReportResponses(
        IReadOnlyList<RunReportResponse> responses,
        IReadOnlyList<string> requestedMetricNames
    )
    {
        var responseOne = responses[0];
        var metricHeaders = requestedMetricNames
            .Select(metricName =>
                responses.SelectMany(response => response.MetricHeaders)
                    .First(header => string.Equals(header.Name, metricName, StringComparison.Ordinal))
                    .Clone()
            )
            .ToList();
        var metricIndexes = metricHeaders
            .Select((header, index) => new { header.Name, Index = index })
            .ToDictionary(item => item.Name, item => item.Index, StringComparer.Ordinal);

        // RowCount is the largest count among the parts. Dimension headers, metadata and kind come
        // from the first response only, so the parts must share their dimensions for the merged
        // rows to line up.
        return new RunReportResponse
        {
            RowCount = responses.Max(response => response.RowCount),
            Metadata = responseOne.Metadata?.Clone(),
            PropertyQuota = MergePropertyQuotas(responses),
            Kind = responseOne.Kind,
            DimensionHeaders = { responseOne.DimensionHeaders },
            MetricHeaders = { metricHeaders },
            Rows = { MergeRows(responses, response => response.Rows, metricIndexes) },
            Totals = { MergeRows(responses, response => response.Totals, metricIndexes) },
            Maximums = { MergeRows(responses, response => response.Maximums, metricIndexes) },
            Minimums = { MergeRows(responses, response => response.Minimums, metricIndexes) },
        };
    }

    /// <summary>
    /// Joins the rows of all responses by their row key. Each merged row starts with one empty
    /// MetricValue per merged header, so a metric that no response supplies stays empty. Each value
    /// is written at the merged index of its header name. When several responses carry the same
    /// metric, as the repeated required metrics do, the value from the later response overwrites
    /// the earlier one.
    /// </summary>
    private static List<Row> MergeRows(
        IReadOnlyList<RunReportResponse> responses,
        Func<RunReportResponse, IEnumerable<Row>> rowsSelector,
        IReadOnlyDictionary<string, int> metricIndexes
    )
    {
        var rowsByDimensions = new Dictionary<string, Row>(StringComparer.Ordinal);
        foreach (var response in responses)
        {
            // A response's own metric positions can differ from the merged positions. For example,
            // if a response has headers [sessions, newUsers] and the merged headers are [newUsers,
            // sessions], then its value at index 0 goes to merged index 1.
            var currentMetricIndexes = response.MetricHeaders
                .Select((header, index) => new { header.Name, Index = index })
                .ToDictionary(item => item.Name, item => item.Index, StringComparer.Ordinal);
            var rowIndex = 0;
            foreach (var responseRow in rowsSelector(response))
            {
                var key = CreateReportRowKey(responseRow, rowIndex++);
                if (!rowsByDimensions.TryGetValue(key, out var mergedRow))
                {
                    mergedRow = new Row();
                    mergedRow.DimensionValues.Add(responseRow.DimensionValues);
                    mergedRow.MetricValues.Add(Enumerable.Range(0, metricIndexes.Count).Select(_ => new MetricValue()));
                    rowsByDimensions.Add(key, mergedRow);
                }

                foreach (var metricHeader in response.MetricHeaders)
                {
                    // The count check skips a header whose value is missing from a short row, so a
                    // missing value never causes an index error.
                    if (
                        currentMetricIndexes.TryGetValue(metricHeader.Name, out var currentMetricIndex)
                        && currentMetricIndex < responseRow.MetricValues.Count
                        && metricIndexes.TryGetValue(metricHeader.Name, out var mergedMetricIndex)
                    )
                    {
                        mergedRow.MetricValues[mergedMetricIndex] = responseRow.MetricValues[currentMetricIndex].Clone();
                    }
                }
            }
        }

        return rowsByDimensions.Values.ToList();
    }

    /// <summary>
    /// Length-prefixes each dimension value and joins the values with the unit separator, so values
    /// that contain the separator or a colon cannot run into each other. For example, the values
    /// "ab" and "c" give "2:ab" and "1:c" joined by the separator. Rows with no dimensions, such as
    /// totals, are keyed by their position, as in "row:0", so the nth such row of every response
    /// merges together. A dimension key always starts with a length, so it never equals a "row:"
    /// key.
    /// </summary>
    private static string CreateReportRowKey(Row row, int rowIndex)
    {
        return row.DimensionValues.Count == 0
            ? $"row:{rowIndex}"
            : string.Join(
                "\u001f",
                row.DimensionValues.Select(value => $"{value.Value.Length}:{value.Value}")
            );
    }

    private static PropertyQuota MergePropertyQuotas(IEnumerable<RunReportResponse> responses)
    {
        return MergePropertyQuotas(responses.Select(response => response.PropertyQuota));
    }

    /// <summary>
    /// Null quotas are dropped, and null is returned when none remain, so the merged report then
    /// has no quota. Otherwise each quota category is combined across the remaining parts.
    /// </summary>
    private static PropertyQuota MergePropertyQuotas(IEnumerable<PropertyQuota> propertyQuotas)
    {
        var quotas = propertyQuotas.Where(quota => quota is not null).ToList();
        if (quotas.Count == 0)
        {
            return null;
        }

        return new PropertyQuota
        {
            TokensPerDay = MergeQuotaStatuses(quotas.Select(quota => quota.TokensPerDay)),
            TokensPerHour = MergeQuotaStatuses(quotas.Select(quota => quota.TokensPerHour)),
            TokensPerProjectPerHour = MergeQuotaStatuses(quotas.Select(quota => quota.TokensPerProjectPerHour)),
            ConcurrentRequests = MergeQuotaStatuses(quotas.Select(quota => quota.ConcurrentRequests)),
            ServerErrorsPerProjectPerHour = MergeQuotaStatuses(quotas.Select(quota => quota.ServerErrorsPerProjectPerHour)),
            PotentiallyThresholdedRequestsPerHour = MergeQuotaStatuses(
                quotas.Select(quota => quota.PotentiallyThresholdedRequestsPerHour)
            ),
        };
    }

    /// <summary>
    /// Consumed is the sum over the parts and Remaining is the smallest value reported. For
    /// example, parts reporting 5 consumed with 900 remaining and 7 consumed with 893 remaining
    /// merge to 12 consumed with 893 remaining.
    /// </summary>
    private static QuotaStatus MergeQuotaStatuses(IEnumerable<QuotaStatus> quotaStatuses)
    {
        var statuses = quotaStatuses.ToList();

        return new QuotaStatus
        {
            Consumed = statuses.Sum(status => status.Consumed),
            Remaining = statuses.Min(status => status.Remaining),
        };
    }

    private static GoogleAnalyticsPropertyQuotaModel ToPropertyQuota(PropertyQuota quota)
    {
        // Maps a quota to the model, or returns null when there is no quota at all.
        return quota is null
            ? null
            : new GoogleAnalyticsPropertyQuotaModel
            {
                TokensPerDay = ToQuotaStatus(quota.TokensPerDay),
                TokensPerHour = ToQuotaStatus(quota.TokensPerHour),
                TokensPerProjectPerHour = ToQuotaStatus(quota.TokensPerProjectPerHour),
                ConcurrentRequests = ToQuotaStatus(quota.ConcurrentRequests),
                ServerErrorsPerProjectPerHour = ToQuotaStatus(quota.ServerErrorsPerProjectPerHour),
                PotentiallyThresholdedRequestsPerHour = ToQuotaStatus(quota.PotentiallyThresholdedRequestsPerHour),
            };
    }

    private static GoogleAnalyticsQuotaStatusModel ToQuotaStatus(QuotaStatus quotaStatus)
    {
        // A missing status becomes zero consumed and zero remaining, so every category in the
        // model always has a value.
        return new GoogleAnalyticsQuotaStatusModel
        {
            Consumed = quotaStatus?.Consumed ?? 0,
            Remaining = quotaStatus?.Remaining ?? 0
        };
    }

    /// <summary>
    /// Always filters on the stream id, wrapped in an and-group. A country id that is empty or
    /// whitespace is left out, and any other country id adds a second condition that needs an exact
    /// match.
    /// </summary>
    private static FilterExpression CreateDimensionFilter(string dataStreamId, string countryId)
    {
        return string.IsNullOrWhiteSpace(countryId)
            ? new FilterExpression
            {
                AndGroup = new FilterExpressionList
                {
                    Expressions =
                    {
                        new FilterExpression
                        {
                            Filter = new Filter
                            {
                                FieldName = "streamId",
                                StringFilter = new Filter.Types.StringFilter { Value = dataStreamId }
                            }
                        }
                    }
                }
            }
        : new FilterExpression
        {
            AndGroup = new FilterExpressionList
            {
                Expressions =
                {
                        new FilterExpression
                        {
                            Filter = new Filter
                            {
                                FieldName = "streamId",
                                StringFilter = new Filter.Types.StringFilter { Value = dataStreamId }
                            }
                        },
                        new FilterExpression
                        {
                            Filter = new Filter
                            {
                                FieldName = "countryId",
                                StringFilter = new Filter.Types.StringFilter
                                {
                                    Value = countryId,
                                    MatchType = Filter.Types.StringFilter.Types.MatchType.Exact
                                }
                            }
                        }
                    }
                }
            };
    }

    /// <summary>
    /// Adds the page path condition to the stream and country filter with a logical and.
    /// </summary>
    private static FilterExpression CreatePageDimensionFilter(string dataStreamId, string countryId, string pagePath)
    {
        return CombineDimensionFilters(CreateDimensionFilter(dataStreamId, countryId), CreatePagePathFilter(pagePath));
    }

    private static FilterExpression CreatePagePathFilter(string pagePath)
    {
        // Accepts the path both with and without trailing slashes. For example, "/blog/" gives the
        // or-group "/blog/" | "/blog", while "/blog" gives one filter because both variants are
        // equal. The root path "/" also gives one filter, because trimming leaves an empty string
        // that is dropped.
        var pagePathVariants = new[] { pagePath, pagePath.TrimEnd('/') }
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.Ordinal)
            .ToList();

        if (pagePathVariants.Count == 1)
        {
            return CreateStringDimensionFilter("pagePath", pagePathVariants[0], true);
        }

        var expression = new FilterExpression
        {
            OrGroup = new FilterExpressionList()
        };
        expression.OrGroup.Expressions.AddRange(
            pagePathVariants.Select(path => CreateStringDimensionFilter("pagePath", path, true))
        );
        return expression;
    }

    /// <summary>
    /// Puts the requested sort key first. An unknown or null SortBy falls back to sessions.
    /// </summary>
    private static IEnumerable<OrderBy> CreateLandingPagePerformanceOrderBys(GetLandingPagePerformanceApiRequest request)
    {
        var orderBys = new List<OrderBy>
        {
            request.SortBy switch
            {
                "landingPage" => CreateDimensionOrderBy("landingPage", request.SortDesc),
                "sessions" => CreateMetricOrderBy("sessions", request.SortDesc),
                "engagementRate" => CreateMetricOrderBy("engagementRate", request.SortDesc),
                "keyEvents" => CreateMetricOrderBy("keyEvents", request.SortDesc),
                "totalRevenue" => CreateMetricOrderBy("totalRevenue", request.SortDesc),
                "averageSessionDuration" => CreateMetricOrderBy("averageSessionDuration", request.SortDesc),
                "sessionKeyEventRate" => CreateMetricOrderBy("sessionKeyEventRate", request.SortDesc),
                "activeUsers" => CreateMetricOrderBy("activeUsers", request.SortDesc),
                "newUsers" => CreateMetricOrderBy("newUsers", request.SortDesc),
                "purchaseRevenue" => CreateMetricOrderBy("purchaseRevenue", request.SortDesc),
                _ => CreateMetricOrderBy("sessions", request.SortDesc)
            }
        };

        // Unless the sort is already by landing page, landing page is added as a second key in the
        // same direction, so rows that tie on the metric still come out in a fixed order.
        if (request.SortBy != "landingPage")
        {
            orderBys.Add(CreateDimensionOrderBy("landingPage", request.SortDesc));
        }

        return orderBys;
    }

    /// <summary>
    /// Returns the stream and country filter unchanged when the channel list is null, or when it
    /// holds only blank entries.
    /// </summary>
    private static FilterExpression CreateTrafficDimensionFilter(
        string dataStreamId,
        string countryId,
        IEnumerable<string> channelGroups
    )
    {
        var baseFilter = CreateDimensionFilter(dataStreamId, countryId);
        if (channelGroups is null)
        {
            return baseFilter;
        }

        // Duplicates are removed without regard to letter case, and the first spelling of each is
        // kept. For example, "Direct" and "direct" give a single channel filter.
        var selectedChannelGroups = channelGroups
            .Where(channelGroup => !string.IsNullOrWhiteSpace(channelGroup))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (!selectedChannelGroups.Any())
        {
            return baseFilter;
        }

        var channelGroupExpression = new FilterExpression
        {
            OrGroup = new FilterExpressionList()
        };
        channelGroupExpression.OrGroup.Expressions.AddRange(selectedChannelGroups.Select(CreateChannelGroupFilter));

        // The channel filters are or-ed with each other, and that group is and-ed with the base
        // filter, so a row must match the stream and country conditions and at least one channel.
        return new FilterExpression
        {
            AndGroup = new FilterExpressionList
            {
                Expressions =
                {
                    baseFilter,
                    channelGroupExpression
                }
            }
        };
    }

    /// <summary>
    /// Returns the base filter itself when there is no additional filter. Otherwise it joins the
    /// two filters with a logical and.
    /// </summary>
    private static FilterExpression CombineDimensionFilters(
        FilterExpression baseFilter,
        FilterExpression additionalFilter
    )
    {
        return additionalFilter is null
            ? baseFilter
            : new FilterExpression
            {
                AndGroup = new FilterExpressionList
                {
                    Expressions =
                    {
                        baseFilter,
                        additionalFilter
                    }
                }
            };
    }
}
