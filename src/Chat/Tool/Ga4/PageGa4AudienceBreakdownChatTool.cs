/*
 * Chat tool that asks PageGa4InsightsChatService for the current page's active users, split by one
 * audience dimension. The base class supplies the group, scope, shared description text and call
 * path. This schema adds dimension and limit to period, and the description ends in a space so the
 * base class's closing sentence joins cleanly.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal sealed class PageGa4AudienceBreakdownChatTool : PageGa4ChatToolBase
{
    public PageGa4AudienceBreakdownChatTool(PageGa4InsightsChatService queryService)
        : base(queryService) { }

    protected override string ToolName => "get_current_page_ga4_audience_breakdown";

    protected override string ToolDescription =>
        "Break down active users by deviceCategory, country, city, or language. " +
        "Success data: { items: [{ value, current_active_users, previous_active_users }], metadata: { dimension, current_total_active_users, previous_total_active_users, property_quota } }. ";

    protected override Dictionary<string, object> ToolParameters => PageGa4ChatToolSchemas.AudienceBreakdown;

    protected override Task<string> ExecuteQueryAsync(
        ChatToolExecutionContext context,
        System.Text.Json.JsonElement arguments,
        CancellationToken cancellationToken)
    {
        return QueryService.ExecuteAudienceBreakdownAsync(context, arguments, cancellationToken);
    }
}
