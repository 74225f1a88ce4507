/*
 * Chat tool for the current page's views, engagement, key events and trend, comparing the current
 * period with the previous one. It takes only a period and forwards the raw argument element to
 * ExecuteContentOverviewAsync. Its description tells the model that rates are ratios from 0 to 1
 * and that engagement time is in seconds, so the model's formatting depends on the service keeping
 * those units.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal sealed class PageGa4ContentOverviewChatTool : PageGa4ChatToolBase
{
    public PageGa4ContentOverviewChatTool(PageGa4InsightsChatService queryService)
        : base(queryService) { }

    protected override string ToolName => "get_current_page_ga4_content_overview";

    protected override string ToolDescription =>
        "Read views, engagement, key events, and the page trend for a supported period. " +
        "Success data: { property_quota, current: { views, avg_engagement_time_seconds, engaged_sessions, key_events, engagement_rate, bounce_rate, views_per_session }, previous: { same metrics }, trend: [{ date_range, date, same metrics }] }. " +
        "Engagement and bounce rates are ratios from 0 to 1; format them as percentages. Engagement time is in seconds. ";

    protected override Dictionary<string, object> ToolParameters => PageGa4ChatToolSchemas.PeriodOnly;

    protected override Task<string> ExecuteQueryAsync(
        ChatToolExecutionContext context,
        System.Text.Json.JsonElement arguments,
        CancellationToken cancellationToken)
    {
        return QueryService.ExecuteContentOverviewAsync(context, arguments, cancellationToken);
    }
}
