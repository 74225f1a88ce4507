/*
 * Registers the site-wide GA4 overview as a chat tool in the "google_analytics" group, gated by
 * the ReadSiteGa4Insights scope. The definition tells the model the response shape and how to
 * present rates, durations and revenue. Execution passes the raw call arguments straight to
 * SiteGa4InsightsChatService.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal sealed class SiteGa4OverviewChatTool : IChatTool
{
    private readonly SiteGa4InsightsChatService insightsService;
    public SiteGa4OverviewChatTool(SiteGa4InsightsChatService insightsService) => this.insightsService = insightsService;
    public string ChatToolGroup => "google_analytics";
    public ChatToolScope Scope => ChatToolScopes.ReadSiteGa4Insights;
    /// <summary>
    /// This expression-bodied property builds a new definition object each time it is read.
    /// </summary>
    public AiChatToolDefinition Definition => new()
    {
        Name = "get_site_ga4_overview",
        Description = "Read aggregate GA4 traffic metrics for the current CMS site over a supported period. Success response: { status: 'success', period, data: { currency_code, current: { sessions, total_users, active_users, engaged_sessions, session_key_event_rate, average_session_duration, average_engagement_time_per_session, bounce_rate, new_users, key_events, purchase_revenue, total_revenue, engagement_rate, event_count, event_count_per_user, user_key_event_rate, event_value }, previous: { same metrics }, property_quota, filters: { ga_data_stream_id, ga_country_id } } }; failures: { status: 'error', error }. State the selected period and distinguish current from previous values. Rates are ratios from 0 to 1; format as percentages. Durations are in seconds; revenue uses currency_code. This tool reads only the current CMS site's mapped GA4 property, not individual pages or other sites.",
        Parameters = PageGa4ChatToolSchemas.PeriodOnly
    };
    /// <summary>
    /// The arguments are forwarded unparsed, and all validation and error mapping happen in the
    /// service.
    /// </summary>
    public Task<string> ExecuteAsync(ChatToolExecutionContext context, AiChatToolCall call, CancellationToken cancellationToken) => insightsService.ExecuteOverviewAsync(context, call.Arguments, cancellationToken);
}
