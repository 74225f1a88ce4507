/*
 * Answers the site-wide GA4 overview tool. It parses the period, then finds the site mapping whose
 * SiteDefinitionId equals the chat context's site. It queries the traffic acquisition dashboard
 * with that mapping's id. It returns the current and previous totals together with the quota and
 * the mapping's filters.
 */
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal sealed class SiteGa4InsightsChatService
{
    private readonly ISiteMappingLoader siteMappingLoader;
    private readonly ITrafficAcquisitionDashboardService trafficService;

    public SiteGa4InsightsChatService(
        ISiteMappingLoader siteMappingLoader,
        ITrafficAcquisitionDashboardService trafficService)
    {
        this.siteMappingLoader = siteMappingLoader;
        this.trafficService = trafficService;
    }

    public async Task<string> ExecuteOverviewAsync(ChatToolExecutionContext context, JsonElement argumentsJson, CancellationToken cancellationToken)
    {
        if (!Ga4ChatJson.TryParseArguments<SiteGa4OverviewArguments>(argumentsJson, out var arguments) || !Ga4ChatPeriodParser.TryParse(arguments.Period, out var period)) return ChatToolJson.Error("invalid_arguments");
        // Every mapping is loaded and then filtered in memory. When several mappings share a site,
        // FirstOrDefault takes the first one in list order.
        var mappings = await siteMappingLoader.ListAsync();
        var siteMapping = mappings.FirstOrDefault(mapping => mapping.SiteDefinitionId == context.SiteDefinitionId);
        if (siteMapping is null) return ChatToolJson.Error("site_ga4_mapping_unavailable");
        var response = await trafficService.GetTrafficAcquisitionOverviewAsync(new GetTrafficAcquisitionOverviewInput { SiteMappingId = siteMapping.Id, Period = period }, cancellationToken);
        // A null Data counts as a failure even when IsSuccess is true, so the Success call below
        // always has metrics to read.
        if (!response.IsSuccess || response.Data is null) return ChatToolJson.Error(response.Message ?? "query_failed");
        // The filters echo the mapping's data stream and country ids, so the answer shows what
        // scoped the numbers.
        return Ga4ChatJson.Success(arguments.Period, new { response.Data.CurrencyCode, response.Data.Current, response.Data.Previous, response.PropertyQuota, filters = new { siteMapping.GaDataStreamId, siteMapping.GaCountryId } });
    }

    private sealed class SiteGa4OverviewArguments { public string Period { get; init; } = string.Empty; }
}
