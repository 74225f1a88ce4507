/*
 * Builds Google Analytics Data API reports, runs them, and turns the returned rows into typed
 * result objects, each carrying the property quota the API reported. Every public method checks
 * its request and hands a lambda to ExecuteWithClientAsync. That method gets a credential, creates
 * a data client for this one call, runs the lambda, and disposes the client. Each lambda builds a
 * RunReportRequest, a realtime request or a batch. The request is narrowed by a dimension filter
 * made from the data stream and country ids, and the rows that come back are read by position.
 * Because of this, the order of dimensions and metrics in a request must match the indexes read
 * afterwards.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google;
using Google.Analytics.Data.V1Beta;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
    {
        /// <summary>
        /// Returns site-wide totals for four metrics, with no breakdown. The request has no
        /// dimensions, so the API answers with at most one row holding the totals for the filtered
        /// traffic. Limit 1 therefore loses nothing.
        /// </summary>
        public Task<GetMarketOverviewApiResults> GetMarketOverviewAsync(
            GetMarketOverviewApiRequest request, CancellationToken cancellationToken)
        {
            // The null check runs before ExecuteWithClientAsync, so a null request never causes a
            // credential lookup or a client creation.
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    // The metric order here fixes the indexes read below: 0 active users, 1
                    // sessions, 2 new users, 3 screen page views. If you insert or reorder a
                    // metric, you must shift those indexes too.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Metrics =
                        {
                            new Metric { Name = GoogleAnalyticsDataMetricNames.ActiveUsers },
                            new Metric { Name = GoogleAnalyticsDataMetricNames.Sessions },
                            new Metric { Name = GoogleAnalyticsDataMetricNames.NewUsers },
                            new Metric { Name = GoogleAnalyticsDataMetricNames.ScreenPageViews }
                        },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = 1
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    // Sessions goes through the int parser while the other three go through the
                    // long parser. The result type's property types decide which parser is used.
                    return new GetMarketOverviewApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        ActiveUsers = ParseLongMetric(GetOverviewMetricValue(response, 0)),
                        Sessions = ParseIntMetric(GetOverviewMetricValue(response, 1)),
                        NewUsers = ParseLongMetric(GetOverviewMetricValue(response, 2)),
                        ScreenPageViews = ParseLongMetric(GetOverviewMetricValue(response, 3))
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Ranks locations at the level named by request.GeographyDimension by active users. Only
        /// request.Limit rows come back, so the caller controls how long the list is.
        /// </summary>
        public Task<GetMarketGeographicDistributionApiResults> GetMarketGeographicDistributionAsync(
            GetMarketGeographicDistributionApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    // Ordering is by active users descending, then by the location name ascending,
                    // so ties come out in a stable order. For example, two cities with 40 users
                    // each appear alphabetically, and the same query gives the same order every
                    // time.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = request.GeographyDimension } },
                        Metrics = { new Metric { Name = GoogleAnalyticsDataMetricNames.ActiveUsers } },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = request.Limit,
                        OrderBys =
                        {
                            CreateMetricOrderBy(GoogleAnalyticsDataMetricNames.ActiveUsers, sortDescending: true),
                            CreateDimensionOrderBy(request.GeographyDimension)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    // Rows missing either the dimension value or the metric value are dropped
                    // instead of being indexed, so a sparse row cannot throw IndexOutOfRange here.
                    // The user count is parsed as a decimal because
                    // GeographicDistributionApiItem.Value is shared with other breakdowns.
                    return new GetMarketGeographicDistributionApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                            .Select(row => new GeographicDistributionApiItem
                            {
                                Location = row.DimensionValues[0].Value,
                                Value = ParseDecimalMetric(row.MetricValues[0].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Returns a full set of performance metrics for each value of request.CoverageDimension,
        /// ranked by active users. The metric list comes from CreateMarketPerformanceMetrics and is
        /// kept in a local variable because it is used twice: once in the request and once in the
        /// row filter below.
        /// </summary>
        public Task<GetMarketTrafficPerformanceApiResults> GetMarketTrafficPerformanceAsync(
            GetMarketTrafficPerformanceApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var performanceMetrics = CreateMarketPerformanceMetrics();
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = request.CoverageDimension } },
                        Metrics = { performanceMetrics },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = request.Limit,
                        OrderBys =
                        {
                            CreateMetricOrderBy(GoogleAnalyticsDataMetricNames.ActiveUsers, sortDescending: true),
                            CreateDimensionOrderBy(request.CoverageDimension)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    return new GetMarketTrafficPerformanceApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= performanceMetrics.Length)
                            .Select(row =>
                            {
                                var item = new GeographicLocationPerformanceApiItem
                                {
                                    Location = row.DimensionValues[0].Value
                                };
                                PopulateTrafficPerformanceMetrics(item, row);
                                return item;
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Lists locations with traffic, revenue and engagement figures. The rows are keyed first
        /// by the requested geography level and then broken down further by continent, country,
        /// region and city, so one location can span several rows.
        /// </summary>
        public Task<GetMarketTopLocationsApiResults> GetMarketTopLocationsAsync(
            GetMarketTopLocationsApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            const string metricName = GoogleAnalyticsDataMetricNames.ActiveUsers;

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    // The positions in this array are the indexes used when mapping rows: 0 active
                    // users (the sort metric), 1 sessions, 2 purchase revenue, 3 total revenue, 4
                    // key events, 5 screen page views, 6 pages per session.
                    var reportMetrics = new[]
                    {
                        new Metric { Name = metricName },
                        new Metric { Name = GoogleAnalyticsDataMetricNames.Sessions },
                        new Metric { Name = GoogleAnalyticsDataMetricNames.PurchaseRevenue },
                        new Metric { Name = GoogleAnalyticsDataMetricNames.TotalRevenue },
                        new Metric { Name = GoogleAnalyticsDataMetricNames.KeyEvents },
                        new Metric { Name = GoogleAnalyticsDataMetricNames.ScreenPageViews },
                        new Metric { Name = GoogleAnalyticsDataMetricNames.PagesPerSession }
                    };
                    // Limit 250000 is the largest number of rows the Data API returns in one
                    // request, so this report asks for everything up to that cap instead of taking
                    // a caller-supplied limit.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions =
                        {
                            new Dimension { Name = request.GeographyDimension },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.Continent },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.Country },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.Region },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.City }
                        },
                        Metrics = { reportMetrics },
                        MetricAggregations = { MetricAggregation.Total },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = 250000,
                        OrderBys =
                        {
                            CreateMetricOrderBy(metricName, sortDescending: true),
                            CreateDimensionOrderBy(request.GeographyDimension)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    // For indexes from 2 upward, each value is guarded by a count check and falls
                    // back to zero when the row is shorter. For example, a row with five metric
                    // values gets 0 for ScreenPageViews and PagesPerSession.
                    return new GetMarketTopLocationsApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        RowCount = response.RowCount,
                        TotalActiveUsers = ParseLongMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
                            Items = [.. response.Rows
                                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                                .Select(row => new MarketTopLocationApiItem
                                {
                                    Location = row.DimensionValues[0].Value,
                                    Sessions = ParseIntMetric(row.MetricValues[1].Value),
                                    PurchaseRevenue = row.MetricValues.Count > 2 ? ParseRequiredDecimalMetric(row.MetricValues[2].Value) : 0m,
                                    TotalRevenue = row.MetricValues.Count > 3 ? ParseRequiredDecimalMetric(row.MetricValues[3].Value) : 0m,
                                    KeyEventsValue = row.MetricValues.Count > 4 ? ParseRequiredDecimalMetric(row.MetricValues[4].Value) : 0m,
                                    ScreenPageViews = row.MetricValues.Count > 5 ? ParseLongMetric(row.MetricValues[5].Value) : 0L,
                                    PagesPerSession = row.MetricValues.Count > 6 ? ParseRequiredDecimalMetric(row.MetricValues[6].Value) : 0m,
                                })]
                        };
                    },
                    cancellationToken);
        }

        /// <summary>
        /// Breaks key events down by event name, ranked by count descending and then by name, and
        /// returns the rows together with the total row count the API reported.
        /// </summary>
        public Task<GetMarketSessionKeyEventsApiResults> GetMarketSessionKeyEventsAsync(
            GetMarketSessionKeyEventsApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            const string metricName = GoogleAnalyticsDataMetricNames.KeyEvents;

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    // Event names with equal counts sort alphanumerically by name, so the order
                    // does not change between calls.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = GoogleAnalyticsDataDimensionNames.EventName } },
                        Metrics = { new Metric { Name = metricName } },
                        MetricAggregations = { MetricAggregation.Total },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = 250000,
                        OrderBys =
                        {
                            CreateMetricOrderBy(metricName, sortDescending: true),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.EventName)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    return new GetMarketSessionKeyEventsApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        RowCount = response.RowCount,
                        TotalKeyEvents = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                            .Select(row => new KeyEventContributionApiItem
                            {
                                EventName = row.DimensionValues[0].Value,
                                KeyEvents = ParseIntMetric(row.MetricValues[0].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Gathers three views of one location in a single batch call: its performance metrics, an
        /// acquisition mix broken down by two dimensions, and a device breakdown. All three share
        /// the same location filter, so their figures describe the same traffic.
        /// </summary>
        public Task<GetMarketGeographicLocationDetailsApiResults> GetMarketGeographicLocationDetailsAsync(
            GetMarketGeographicLocationDetailsApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    // The ordering below reads mixDimensions[0] and [1], so
                    // CreateMarketMixDimensions must return at least two dimensions for the chosen
                    // geography level. Rows are later mapped from those same two positions.
                    var mixDimensions = CreateMarketMixDimensions(request.GeographyDimension, request.GeographyLevel);
                    var metricName = GoogleAnalyticsDataMetricNames.ActiveUsers;

                    // The filter already narrows the data to one location, so one row is expected
                    // and Limit 1 is enough. GetSingleLocationPerformance later checks that this
                    // row carries every requested metric.
                    var performanceRequest = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = request.GeographyDimension } },
                        Metrics = { CreateMarketPerformanceMetrics() },
                        DimensionFilter = CreateMarketLocationFilter(request.DataStreamId, request.CountryId, request.GeographyDimension, request.Location),
                        DateRanges = { request.DateRange },
                        Limit = 1
                    };

                    // Ranks the two-dimension mix by active users and then sorts by each mix
                    // dimension in turn. When user counts tie, the order is decided first by the
                    // first dimension's value and then by the second's.
                    var acquisitionMixRequest = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { mixDimensions },
                        Metrics = { new Metric { Name = metricName } },
                        DimensionFilter = CreateMarketLocationFilter(request.DataStreamId, request.CountryId, request.GeographyDimension, request.Location),
                        DateRanges = { request.DateRange },
                        Limit = request.Limit,
                        OrderBys =
                        {
                            CreateMetricOrderBy(metricName, sortDescending: true),
                            CreateDimensionOrderBy(mixDimensions[0].Name),
                            CreateDimensionOrderBy(mixDimensions[1].Name)
                        }
                    };

                    // The device breakdown uses the same filter and metric as the mix, so both
                    // lists count the same users.
                    var deviceRequest = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = GoogleAnalyticsDataDimensionNames.DeviceCategory } },
                        Metrics = { new Metric { Name = metricName } },
                        DimensionFilter = CreateMarketLocationFilter(request.DataStreamId, request.CountryId, request.GeographyDimension, request.Location),
                        DateRanges = { request.DateRange },
                        Limit = request.Limit,
                        OrderBys =
                        {
                            CreateMetricOrderBy(metricName, sortDescending: true),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.DeviceCategory)
                        }
                    };

                    // The three requests are sent as one batch, and the reports come back in the
                    // order they were listed. The Data API accepts up to five requests per batch,
                    // so three fit in one round trip.
                    var responses = await client.BatchRunReportsAsync(new BatchRunReportsRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Requests = { performanceRequest, acquisitionMixRequest, deviceRequest }
                    }, ct).ConfigureAwait(false);

                    // GetBatchReport turns a short batch into a GoogleApiException instead of
                    // letting an index error escape. Because that exception is thrown inside the
                    // operation, ExecuteWithClientAsync then passes it to
                    // CreateGoogleApiException.
                    var performanceResponse = GetBatchReport(responses, 0);
                    var acquisitionMixResponse = GetBatchReport(responses, 1);
                    var deviceResponse = GetBatchReport(responses, 2);
                    // No row means the location had no matching traffic in the range. In that case
                    // Performance is set to null instead of being filled with zeros.
                    var performanceRow = performanceResponse.Rows.FirstOrDefault();

                    // The quota is taken from the first report only. The other two reports in the
                    // batch contribute no quota information to the result.
                    return new GetMarketGeographicLocationDetailsApiResults
                    {
                        PropertyQuota = ToPropertyQuota(performanceResponse.PropertyQuota),
                        Performance = performanceRow is null
                            ? null
                            :GetSingleLocationPerformance(performanceRequest, performanceRow),
                        AcquisitionMix = [.. acquisitionMixResponse.Rows
                            .Where(row => row.DimensionValues.Count >= 2 && row.MetricValues.Count > 0)
                            .Select(row => new MarketLocationMixApiItem
                            {
                                Scope = row.DimensionValues[0].Value,
                                Value = row.DimensionValues[1].Value,
                                Users = ParseIntMetric(row.MetricValues[0].Value)
                            })],
                        DevicePerformance = [.. deviceResponse.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                            .Select(row => new GeographicLocationDevicePerformanceApiItem
                            {
                                DeviceCategory = row.DimensionValues[0].Value,
                                ActiveUsers = ParseIntMetric(row.MetricValues[0].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Returns session counts by channel group, source and medium, ranked by sessions. The
        /// caller limits the number of rows.
        /// </summary>
        public Task<GetMarketTrafficSourcesApiResults> GetMarketTrafficSourcesAsync(
            GetMarketTrafficSourcesApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    // Ties on sessions are broken by source, then medium, then channel group. This
                    // order differs from the order of the dimensions, so the returned rows are
                    // sorted by fields that are not in their own column order.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions =
                        {
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.SessionDefaultChannelGroup },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.SessionSource },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.SessionMedium }
                        },
                        Metrics = { new Metric { Name = GoogleAnalyticsDataMetricNames.Sessions } },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = request.Limit,
                        OrderBys =
                        {
                            CreateMetricOrderBy(GoogleAnalyticsDataMetricNames.Sessions, sortDescending: true),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.SessionSource),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.SessionMedium),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.SessionDefaultChannelGroup)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    return new GetMarketTrafficSourcesApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count >= 3 && row.MetricValues.Count > 0)
                            .Select(row => new TrafficAcquisitionSourceMediumDistributionApiItem
                            {
                                Source = row.DimensionValues[1].Value,
                                Medium = row.DimensionValues[2].Value,
                                Sessions = ParseIntMetric(row.MetricValues[0].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Breaks active users down by device category. The device name is placed in the Location
        /// field of the shared GeographicDistributionApiItem, so consumers treat it as a generic
        /// label.
        /// </summary>
        public Task<GetMarketDevicesApiResults> GetMarketDevicesAsync(
            GetMarketDevicesApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            const string metricName = GoogleAnalyticsDataMetricNames.ActiveUsers;

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = GoogleAnalyticsDataDimensionNames.DeviceCategory } },
                        Metrics = { new Metric { Name = metricName } },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = request.Limit,
                        OrderBys =
                        {
                            CreateMetricOrderBy(metricName, sortDescending: true),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.DeviceCategory)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    return new GetMarketDevicesApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                            .Select(row => new GeographicDistributionApiItem
                            {
                                Location = row.DimensionValues[0].Value,
                                Value = ParseDecimalMetric(row.MetricValues[0].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Ranks the values of a caller-chosen technology dimension by active users and attaches
        /// the full performance metric set to each value. Rows are mapped with the same helper as
        /// the coverage report.
        /// </summary>
        public Task<GetMarketTechnologyApiResults> GetMarketTechnologyAsync(
            GetMarketTechnologyApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            const string metricName = GoogleAnalyticsDataMetricNames.ActiveUsers;

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    // The array is kept so the row filter below can compare each row against
                    // performanceMetrics.Length. PopulateTrafficPerformanceMetrics reads every
                    // requested position, so shorter rows must be dropped first.
                    var performanceMetrics = CreateMarketPerformanceMetrics();
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = request.TechnologyDimension } },
                        Metrics = { performanceMetrics },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = request.Limit,
                        OrderBys =
                        {
                            CreateMetricOrderBy(metricName, sortDescending: true),
                            CreateDimensionOrderBy(request.TechnologyDimension)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    return new GetMarketTechnologyApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= performanceMetrics.Length)
                            .Select(row =>
                            {
                                var item = new TechnologyPerformanceApiItem
                                {
                                    Value = row.DimensionValues[0].Value
                                };
                                PopulateTrafficPerformanceMetrics(item, row);
                                return item;
                            })]
                    };
                },
                cancellationToken);
        }
        /// <summary>
        /// Ranks landing pages, including their query strings, by sessions. The same page with
        /// different query strings produces separate rows.
        /// </summary>
        public Task<GetMarketTopLandingPagesApiResults> GetMarketTopLandingPagesAsync(
            GetMarketTopLandingPagesApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var reportMetrics = CreateAiTrafficSourcePerformanceMetrics();
                    // The request carries the full source performance metric set, but only the
                    // first metric of each row is read into Sessions. Sorting still uses the
                    // sessions metric by name, so the ranking is independent of which metric sits
                    // at index 0.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = GoogleAnalyticsDataDimensionNames.LandingPagePlusQueryString } },
                        Metrics = { reportMetrics },
                        MetricAggregations = { MetricAggregation.Total },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = 250000,
                        OrderBys =
                        {
                            CreateMetricOrderBy(GoogleAnalyticsDataMetricNames.Sessions, sortDescending: true),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.LandingPagePlusQueryString)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    return new GetMarketTopLandingPagesApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        RowCount = response.RowCount,
                        TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                            .Select(row => new LandingPageDistributionApiItem
                            {
                                LandingPage = row.DimensionValues[0].Value,
                                Sessions = ParseIntMetric(row.MetricValues[0].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Returns one total of active users for the range. With no dimensions, the API returns a
        /// single row or none, and a missing row or value reaches ParseLongMetric as null through
        /// the null-conditional chain.
        /// </summary>
        public Task<GetMarketActiveUsersApiResults> GetMarketActiveUsersAsync(
            GetMarketActiveUsersApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            const string metricName = GoogleAnalyticsDataMetricNames.ActiveUsers;

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Metrics = { new Metric { Name = metricName } },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = 1
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    return new GetMarketActiveUsersApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        ActiveUsers = ParseLongMetric(response.Rows.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value)
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Returns the current active-user total from the realtime endpoint. Realtime requests take
        /// no date range; the API uses its own recent window.
        /// </summary>
        public Task<GetMarketActiveUsersRealtimeApiResults> GetMarketActiveUsersRealtimeAsync(
            GetMarketActiveUsersRealtimeApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            // This request is built before ExecuteWithClientAsync runs, so any exception from the
            // filter builder surfaces before a credential is looked up.
            var reportRequest = new RunRealtimeReportRequest
            {
                Property = ToProperty(request.PropertyId),
                Metrics = { new Metric { Name = GoogleAnalyticsDataMetricNames.ActiveUsers } },
                DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                Limit = 1
            };

            // Realtime calls go straight to the client instead of through RunReportAsync, which
            // only accepts standard report requests.
            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var response = await client.RunRealtimeReportAsync(reportRequest, ct).ConfigureAwait(false);

                    return new GetMarketActiveUsersRealtimeApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        ActiveUsers = ParseLongMetric(response.Rows.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value)
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Returns a time series of event counts for page-view events. The date dimension and the
        /// way events are counted come from the request and are passed to
        /// CreateMarketPageViewChartDimensionFilter together with the stream and country ids.
        /// </summary>
        public Task<GetMarketPageViewChartApiResults> GetMarketPageViewChartAsync(
            GetMarketPageViewChartApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            const string metricName = GoogleAnalyticsDataMetricNames.EventCount;

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    // Sorting is only by the date dimension, ascending and alphanumeric.
                    // Fixed-width, year-first date values therefore come back in time order, and
                    // the rows can be charted without re-sorting.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = request.DateDimension } },
                        Metrics = { new Metric { Name = metricName } },
                        DimensionFilter = CreateMarketPageViewChartDimensionFilter(
                            request.DataStreamId,
                            request.CountryId,
                            request.PageEventName,
                            request.EventCountMethodDimension),
                        DateRanges = { request.DateRange },
                        Limit = 250000,
                        OrderBys =
                        {
                            CreateDimensionOrderBy(request.DateDimension)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    // A row needs only its date to be kept. If it has no metric value, its count
                    // defaults to 0, so a date present in the response is never silently dropped
                    // from the chart.
                    return new GetMarketPageViewChartApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0)
                            .Select(row => new PageViewCountChartApiItem
                            {
                                Date = row.DimensionValues[0].Value,
                                PageViews = row.MetricValues.Count > 0 ? ParseLongMetric(row.MetricValues[0].Value) : 0L
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Returns realtime event counts per page, ranked by count descending, with the filter
        /// restricted to the requested page event name.
        /// </summary>
        public Task<GetMarketPageViewRealtimeApiResults> GetMarketPageViewRealtimeAsync(
            GetMarketPageViewRealtimeApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            const string metricName = GoogleAnalyticsDataMetricNames.EventCount;

            // Rows are grouped by both page title and page path with query string. The same path
            // under two titles therefore yields two items.
            var reportRequest = new RunRealtimeReportRequest
            {
                Property = ToProperty(request.PropertyId),
                Dimensions =
                {
                    new Dimension { Name = GoogleAnalyticsDataDimensionNames.PageTitle },
                    new Dimension { Name = GoogleAnalyticsDataDimensionNames.PagePathPlusQueryString }
                },
                Metrics = { new Metric { Name = metricName } },
                DimensionFilter = CreateMarketPageViewRealtimeDimensionFilter(
                    request.DataStreamId,
                    request.CountryId,
                    request.PageEventName),
                Limit = 250000,
                OrderBys =
                {
                    CreateMetricOrderBy(metricName, sortDescending: true)
                }
            };

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var response = await client.RunRealtimeReportAsync(reportRequest, ct).ConfigureAwait(false);

                    // Only the path (dimension index 1) is copied to the item. The title at index
                    // 0 affects grouping but is not returned.
                    return new GetMarketPageViewRealtimeApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count >= 2 && row.MetricValues.Count > 0)
                            .Select(row => new PageRealtimeMetricApiItem
                            {
                                DimensionValue = row.DimensionValues[1].Value,
                                Value = ParseLongMetric(row.MetricValues[0].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Returns site-wide totals for active users, sessions and key events. There are no
        /// dimensions, so at most one row comes back and Limit 1 is enough.
        /// </summary>
        public Task<GetAiTrafficOverviewApiResults> GetAiTrafficOverviewAsync(
            GetAiTrafficOverviewApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    // The indexes read below follow this order: 0 active users, 1 sessions, 2 key
                    // events.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Metrics =
                        {
                            new Metric { Name = GoogleAnalyticsDataMetricNames.ActiveUsers },
                            new Metric { Name = GoogleAnalyticsDataMetricNames.Sessions },
                            new Metric { Name = GoogleAnalyticsDataMetricNames.KeyEvents }
                        },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = 1
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    return new GetAiTrafficOverviewApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        ActiveUsers = ParseLongMetric(GetOverviewMetricValue(response, 0)),
                        Sessions = ParseIntMetric(GetOverviewMetricValue(response, 1)),
                        KeyEvents = ParseIntMetric(GetOverviewMetricValue(response, 2))
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Lists countries by active users, descending, with ties broken by country name. The
        /// caller-supplied limit sets how many countries are returned.
        /// </summary>
        public Task<GetAiTrafficCoverageApiResults> GetAiTrafficCoverageAsync(
            GetAiTrafficCoverageApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = GoogleAnalyticsDataDimensionNames.Country } },
                        Metrics = { new Metric { Name = GoogleAnalyticsDataMetricNames.ActiveUsers } },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = request.Limit,
                        OrderBys =
                        {
                            CreateMetricOrderBy(GoogleAnalyticsDataMetricNames.ActiveUsers, sortDescending: true),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.Country)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    return new GetAiTrafficCoverageApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                            .Select(row => new AiTrafficCoverageApiItem
                            {
                                Country = row.DimensionValues[0].Value,
                                ActiveUsers = ParseLongMetric(row.MetricValues[0].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Ranks cities by sessions, with each row fully qualified by continent, country, region
        /// and city. Two cities with the same name in different regions therefore stay separate.
        /// </summary>
        public Task<GetAiTrafficTopCitiesApiResults> GetAiTrafficTopCitiesAsync(
            GetAiTrafficTopCitiesApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var reportMetrics = CreateAiTrafficSourcePerformanceMetrics();
                    // The tie-break order goes from continent down to city, so cities with equal
                    // sessions are grouped by place, broadest level first.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions =
                        {
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.Continent },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.Country },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.Region },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.City }
                        },
                        Metrics = { reportMetrics },
                        MetricAggregations = { MetricAggregation.Total },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = 250000,
                        OrderBys =
                        {
                            CreateMetricOrderBy(GoogleAnalyticsDataMetricNames.Sessions, sortDescending: true),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.Continent),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.Country),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.Region),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.City)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    // The dimension indexes 0 to 3 follow the order of the request's dimensions.
                    // The metric indexes 0 to 4 are read in the order active users, sessions, key
                    // events, views per session, average session duration.
                    return new GetAiTrafficTopCitiesApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        RowCount = response.RowCount,
                        TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                            .Select(row => new AiTrafficTopCityApiItem
                            {
                                Continent = row.DimensionValues[0].Value,
                                Country = row.DimensionValues[1].Value,
                                Region = row.DimensionValues[2].Value,
                                City = row.DimensionValues[3].Value,
                                ActiveUsers = ParseLongMetric(row.MetricValues[0].Value),
                                Sessions = ParseIntMetric(row.MetricValues[1].Value),
                                KeyEvents = ParseIntMetric(row.MetricValues[2].Value),
                                ViewsPerSession = ParseDecimalMetric(row.MetricValues[3].Value),
                                AverageSessionDurationSeconds = ParseDecimalMetric(row.MetricValues[4].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Ranks landing pages by sessions. The rows then pass through ExtractRowsWithCoursePath
        /// before mapping, so the result holds only the rows that helper yields.
        /// </summary>
        public Task<GetAiTrafficTopCoursesApiResults> GetAiTrafficTopCoursesAsync(
            GetAiTrafficTopCoursesApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var reportMetrics = CreateAiTrafficSourcePerformanceMetrics();
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions = { new Dimension { Name = GoogleAnalyticsDataDimensionNames.LandingPagePlusQueryString } },
                        Metrics = { reportMetrics },
                        MetricAggregations = { MetricAggregation.Total },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = 250000,
                        OrderBys =
                        {
                            CreateMetricOrderBy(GoogleAnalyticsDataMetricNames.Sessions, sortDescending: true),
                            CreateDimensionOrderBy(GoogleAnalyticsDataDimensionNames.LandingPagePlusQueryString)
                        }
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    // RowCount is copied from the raw response, before ExtractRowsWithCoursePath
                    // narrows the rows. It can therefore be larger than the number of items
                    // returned.
                    return new GetAiTrafficTopCoursesApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        RowCount = response.RowCount,
                        TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
                        Items = [.. ExtractRowsWithCoursePath(response)
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                            .Select(row => new AiTrafficTopCourseApiItem
                            {
                                LandingPage = row.DimensionValues[0].Value,
                                ActiveUsers = ParseLongMetric(row.MetricValues[0].Value),
                                Sessions = ParseIntMetric(row.MetricValues[1].Value),
                                KeyEvents = ParseIntMetric(row.MetricValues[2].Value),
                                ViewsPerSession = ParseDecimalMetric(row.MetricValues[3].Value),
                                AverageSessionDurationSeconds = ParseDecimalMetric(row.MetricValues[4].Value)
                            })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Runs the same landing-page report once for each date range and merges the results per
        /// landing page. The request is rejected unless at least two ranges are given.
        /// </summary>
        public Task<GetAiTrafficTopPagesDateComparisonApiResults> GetAiTrafficTopPagesDateComparisonAsync(
            GetAiTrafficTopPagesDateComparisonApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            // This check runs before ExecuteWithClientAsync, so a request with too few ranges
            // fails at once with ArgumentException. No credential lookup or client creation
            // happens.
            if (request.DateRanges.Count < 2)
            {
                throw new ArgumentException("At least two date ranges are required.", nameof(request));
            }

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var reportMetrics = CreateAiTrafficSourcePerformanceMetrics();
                    // Each date range gets its own request instead of one request with several
                    // ranges. Every report then returns rows for a single period, and the merge
                    // below never has to tell periods apart inside one row.
                    var reports = request.DateRanges
                        .Select(dateRange => new RunReportRequest
                        {
                            Property = ToProperty(request.PropertyId),
                            Dimensions = { new Dimension { Name = GoogleAnalyticsDataDimensionNames.LandingPagePlusQueryString } },
                            Metrics = { reportMetrics },
                            DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                            DateRanges = { dateRange },
                            Limit = request.Limit
                        })
                        .ToArray();

                    // All per-range requests go in one batch call. The Data API accepts at most
                    // five requests per batch, which limits how many date ranges one call can
                    // compare.
                    var batchRequest = new BatchRunReportsRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Requests = { reports }
                    };

                    var response = await client.BatchRunReportsAsync(batchRequest, ct).ConfigureAwait(false);
                    // The dictionary is keyed by landing page using ordinal comparison. Pages that
                    // differ only in letter case or query string are kept as separate entries.
                    var aggregatedRows = new Dictionary<string, ComparisonAccumulator>(StringComparer.Ordinal);

                    foreach (var report in response.Reports)
                    {
                        // Rows that lack a dimension value or any metric value are skipped before
                        // their values are read. Such rows add nothing to any accumulator.
                        foreach (var row in report.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0))
                        {
                            var landingPage = row.DimensionValues[0].Value;
                            if (!aggregatedRows.TryGetValue(landingPage, out var accumulator))
                            {
                                accumulator = new ComparisonAccumulator();
                                aggregatedRows.Add(landingPage, accumulator);
                            }

                            // Count metrics are added up across all ranges. For example, a page
                            // with 10 sessions in the first range and 15 in the second ends with
                            // 25.
                            accumulator.ActiveUsers += ParseLongMetric(row.MetricValues[0].Value);
                            accumulator.Sessions += ParseIntMetric(row.MetricValues[1].Value);
                            accumulator.KeyEvents += ParseIntMetric(row.MetricValues[2].Value);
                            // Ratio metrics are not summed. The accumulator keeps the largest
                            // value seen in any range, so a page with 1.5 and then 2.0 views per
                            // session reports 2.0.
                            accumulator.ViewsPerSession = Math.Max(accumulator.ViewsPerSession, ParseDecimalMetric(row.MetricValues[3].Value));
                            accumulator.AverageSessionDurationSeconds = Math.Max(accumulator.AverageSessionDurationSeconds, ParseDecimalMetric(row.MetricValues[4].Value));
                        }
                    }

                    // The quota comes from the first report in the batch, or is passed to
                    // ToPropertyQuota as null when the batch returned no reports.
                    return new GetAiTrafficTopPagesDateComparisonApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.Reports.FirstOrDefault()?.PropertyQuota),
                        Items = [.. aggregatedRows.Select(entry => new AiTrafficTopPageApiItem
                        {
                            LandingPage = entry.Key,
                            ActiveUsers = entry.Value.ActiveUsers,
                            Sessions = entry.Value.Sessions,
                            KeyEvents = entry.Value.KeyEvents,
                            ViewsPerSession = entry.Value.ViewsPerSession,
                            AverageSessionDurationSeconds = entry.Value.AverageSessionDurationSeconds
                        })]
                    };
                },
                cancellationToken);
        }

        /// <summary>
        /// Breaks landing-page performance down by country, region and city. Each row is one page
        /// within one location, and the caller-supplied limit sets how many rows come back.
        /// </summary>
        public Task<GetAiTrafficPageByLocationApiResults> GetAiTrafficPageByLocationAsync(
            GetAiTrafficPageByLocationApiRequest request, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(request);

            return ExecuteWithClientAsync(
                async (client, ct) =>
                {
                    var reportMetrics = CreateAiTrafficSourcePerformanceMetrics();
                    // The four dimension positions here are the indexes read below: 0 country, 1
                    // region, 2 city, 3 landing page with query string.
                    var report = new RunReportRequest
                    {
                        Property = ToProperty(request.PropertyId),
                        Dimensions =
                        {
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.Country },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.Region },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.City },
                            new Dimension { Name = GoogleAnalyticsDataDimensionNames.LandingPagePlusQueryString }
                        },
                        Metrics = { reportMetrics },
                        DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                        DateRanges = { request.DateRange },
                        Limit = request.Limit
                    };

                    var response = await RunReportAsync(client, report, ct).ConfigureAwait(false);

                    // No order-by is set, so the rows arrive in whatever order the API chooses.
                    // RowCount reports how many rows matched in total, beyond the returned limit.
                    return new GetAiTrafficPageByLocationApiResults
                    {
                        PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                        RowCount = response.RowCount,
                        Items = [.. response.Rows
                            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                            .Select(row => new AiTrafficPageByLocationApiItem
                            {
                                Country = row.DimensionValues[0].Value,
                                Region = row.DimensionValues[1].Value,
                                City = row.DimensionValues[2].Value,
                                LandingPage = row.DimensionValues[3].Value,
                                ActiveUsers = ParseLongMetric(row.MetricValues[0].Value),
                                Sessions = ParseIntMetric(row.MetricValues[1].Value),
                                KeyEvents = ParseIntMetric(row.MetricValues[2].Value),
                                ViewsPerSession = ParseDecimalMetric(row.MetricValues[3].Value),
                                AverageSessionDurationSeconds = ParseDecimalMetric(row.MetricValues[4].Value)
                            })]
                    };
                },
                cancellationToken);
        }


        /// <summary>
        /// Returns the report at a given position in a batch response. A missing position is
        /// treated as a broken response, not a programming error, so the exception names the
        /// contract mismatch.
        /// </summary>
        private static RunReportResponse GetBatchReport(BatchRunReportsResponse response, int index)
        {
            // Negative and too-large indexes are rejected alike. For example, if the API returned
            // two reports and index 2 is asked for, a GoogleApiException is thrown instead of an
            // ArgumentOutOfRangeException.
            if (index < 0 || index >= response.Reports.Count)
            {
                throw new GoogleApiException(
                    "Google Analytics returned an unexpected number of batch reports.",
                    "Google.Analytics.Contract",
                    "Unexpected batch results");
            }

            return response.Reports[index];
        }

        private static RunReportRequest CreateGeographicCoverageReportRequest(
            GetGeographicCoverageApiRequest request, IReadOnlyList<string> dimensions)
        {
            var report = new RunReportRequest
            {
                Property = ToProperty(request.PropertyId),
                Metrics = { new Metric { Name = request.MetricName } },
                DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                DateRanges = { request.DateRange },
                Limit = request.Limit
            };

            foreach (var dimension in dimensions)
            {
                report.Dimensions.Add(new Dimension { Name = dimension });
            }

            var orderBys = report.OrderBys;
            orderBys.Add(CreateMetricOrderBy(request.MetricName, sortDescending: true));
            orderBys.AddRange(dimensions.Select(dimension => CreateDimensionOrderBy(dimension)));

            return report;
        }

        /// <summary>
        /// Gives each operation a fresh client and always disposes it. Non-cancellation failures
        /// are turned into the exception type built by CreateGoogleApiException, while cancellation
        /// exceptions pass through unchanged.
        /// </summary>
        private async Task<T> ExecuteWithClientAsync<T>(
            Func<BetaAnalyticsDataClient, CancellationToken, Task<T>> operation, CancellationToken cancellationToken)
        {
            // The credential is fetched on every call. With no credential registered, the call
            // fails before any client is created.
            var credential = CredentialService.GetAdminManagedGoogleAnalyticsData()
                ?? throw new GoogleApiException("Google Analytics Data credential is not registered.", ServiceName);

            // Both the credential lookup and the client creation happen outside the try block.
            // Their exceptions therefore skip the conversion below, and there is no client to
            // dispose if creation fails.
            var clientCreationResult = await GoogleCredentials.CreateDataClientAsync(credential, cancellationToken).ConfigureAwait(false);

            try
            {
                // The operation receives the caller's token, so request building and the API calls
                // inside it observe the same cancellation.
                return await operation(clientCreationResult.Client, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (!cancellationToken.IsCancellationRequested)
            {
                // The filter lets exceptions through untouched once cancellation has been
                // requested. A cancelled call therefore surfaces as cancellation, not as a
                // GoogleApiException.
                throw CreateGoogleApiException(exception);
            }
            finally
            {
                // Disposal runs on success, on failure and on cancellation alike, so no client
                // outlives the call that created it.
                await clientCreationResult.DisposeAsync().ConfigureAwait(false);
            }
        }



        /// <summary>
        /// Maps the single row of the location performance report to an item by fixed positions 0
        /// to 7. CreateMarketPerformanceMetrics must keep producing metrics in exactly the order
        /// read here.
        /// </summary>
        private static GeographicLocationPerformanceApiItem GetSingleLocationPerformance(
            RunReportRequest request, Row row)
        {
            // The check compares against the metrics actually requested, not a fixed number. If a
            // metric is added to the request but the row comes back short, the method throws a
            // GoogleApiException naming the dimension and both counts.
            if (row.MetricValues.Count < request.Metrics.Count)
            {
                throw new GoogleApiException(
                    $"Google Analytics report for {request.Dimensions[0].Name} returned {row.MetricValues.Count} metric values; expected {request.Metrics.Count}.",
                    "Google.Analytics.Contract",
                    "Unexpected market location performance metrics");
            }

            // Counts use the long or int parser and rates use the decimal parser, matching the
            // property types of GeographicLocationPerformanceApiItem.
            return new GeographicLocationPerformanceApiItem
            {
                Location = row.DimensionValues[0].Value,
                Users = ParseLongMetric(row.MetricValues[0].Value),
                Sessions = ParseIntMetric(row.MetricValues[1].Value),
                NewUsers = ParseLongMetric(row.MetricValues[2].Value),
                NewUserRate = ParseDecimalMetric(row.MetricValues[3].Value),
                EngagedSessions = ParseIntMetric(row.MetricValues[4].Value),
                AverageEngagementTime = ParseDecimalMetric(row.MetricValues[5].Value),
                BounceRate = ParseDecimalMetric(row.MetricValues[6].Value),
                ViewsPerSession = ParseDecimalMetric(row.MetricValues[7].Value)
            };
        }
    }
}
