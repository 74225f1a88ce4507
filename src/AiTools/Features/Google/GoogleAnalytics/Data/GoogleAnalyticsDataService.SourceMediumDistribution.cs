/*
 * Asks the Analytics Data API for sessions broken down by session source and medium, filtered by
 * data stream, country and channel group, and turns the report into one result. That result
 * carries a grand total, the property's quota status and one item per source-medium pair. The
 * report is run through the shared RunReportAsync helper of this partial class.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    private static async Task<GetTrafficAcquisitionSourceMediumDistributionApiResults> GetTrafficAcquisitionSourceMediumDistributionAsync(GetTrafficAcquisitionSourceMediumDistributionApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var runReportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = "sessionSource" },
                new Dimension { Name = "sessionMedium" }
            },
            Metrics = { new Metric { Name = "sessions" } },
            DimensionFilter = CreateTrafficAcquisitionFilter(request.DataStreamId, request.CountryId, request.ChannelGroup),
            DateRanges = { request.DateRange },
            MetricAggregations = { MetricAggregation.Total },
            Limit = request.Limit
        };
        // Order-bys apply in the sequence they are added, so rows sort by sessions first; source
        // and then medium only break ties between rows with equal session counts.
        runReportRequest.OrderBys.Add(CreateMetricOrderBy("sessions", true));
        runReportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionSource", false));
        runReportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionMedium", false));

        var response = await RunReportAsync(client, runReportRequest, cancellationToken);

        return new GetTrafficAcquisitionSourceMediumDistributionApiResults
        {
            TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Items = response.Rows
                .Where(static row => row.DimensionValues.Count >= 2 && row.MetricValues.Count > 0)
                .Select(row => new TrafficAcquisitionSourceMediumDistributionApiItem
                {
                    Source = row.DimensionValues[0].Value,
                    Medium = row.DimensionValues[1].Value,
                    Sessions = ParseIntMetric(row.MetricValues[0].Value)
                })
                .ToList()
        };
    }
}
