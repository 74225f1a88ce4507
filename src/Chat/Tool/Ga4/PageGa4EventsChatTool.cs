/*
 * Chat tool for the current page's event counts, comparing the current period with the previous
 * one. Its Events schema adds only_key_event, where null keeps the key-events-only default stated
 * in the description, and a limit. The raw arguments go to ExecuteEventsAsync, and the description
 * tells the model that metadata.only_key_event reports the choice that was applied.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal sealed class PageGa4EventsChatTool : PageGa4ChatToolBase
{
    public PageGa4EventsChatTool(PageGa4InsightsChatService queryService)
        : base(queryService) { }

    protected override string ToolName => "get_current_page_ga4_events";

    protected override string ToolDescription =>
        "Read events for a supported period. By default only key events are returned. " +
        "Success data: { items: [{ event_name, current_count, previous_count }], metadata: { only_key_event, count_metric, current_total_count, previous_total_count, property_quota } }. ";

    protected override Dictionary<string, object> ToolParameters => PageGa4ChatToolSchemas.Events;

    protected override Task<string> ExecuteQueryAsync(
        ChatToolExecutionContext context,
        System.Text.Json.JsonElement arguments,
        CancellationToken cancellationToken)
    {
        return QueryService.ExecuteEventsAsync(context, arguments, cancellationToken);
    }
}
