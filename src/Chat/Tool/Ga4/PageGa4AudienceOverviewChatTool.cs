/*
 * Chat tool for the current page's active, new and returning active users, comparing the current
 * period with the previous one. It takes only a period through the PeriodOnly schema and forwards
 * the raw argument element to ExecuteAudienceOverviewAsync. The base class builds the full
 * definition and routes ExecuteAsync here.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal sealed class PageGa4AudienceOverviewChatTool : PageGa4ChatToolBase
{
    public PageGa4AudienceOverviewChatTool(PageGa4InsightsChatService queryService)
        : base(queryService) { }

    protected override string ToolName => "get_current_page_ga4_audience_overview";

    protected override string ToolDescription =>
        "Read active, new, and returning active users for a supported period. " +
        "Success data: { property_quota, period, period_type, current: { active_users, new_users, returning_active_users }, previous: { active_users, new_users, returning_active_users } }. ";

    protected override Dictionary<string, object> ToolParameters => PageGa4ChatToolSchemas.PeriodOnly;

    protected override Task<string> ExecuteQueryAsync(
        ChatToolExecutionContext context,
        System.Text.Json.JsonElement arguments,
        CancellationToken cancellationToken)
    {
        return QueryService.ExecuteAudienceOverviewAsync(context, arguments, cancellationToken);
    }
}
