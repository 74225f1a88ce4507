/*
 * Exposes the outbound-links query for the current page as a chat tool. The base class supplies
 * the shared wiring, and this subclass fills in the name, the description the model reads and the
 * period-and-limit schema. It then routes execution to ExecuteLinksAsync.
 */
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal sealed class PageGa4LinksChatTool : PageGa4ChatToolBase
{
    public PageGa4LinksChatTool(PageGa4InsightsChatService queryService) : base(queryService) { }
    protected override string ToolName => "get_current_page_ga4_links";
    /// <summary>
    /// The described shape matches what SerializeListResponse builds from the links response.
    /// </summary>
    protected override string ToolDescription => "Read outbound links and their click counts for a supported period. Success data: { items: [{ url, current_clicks, previous_clicks }], metadata: { current_total_clicks, previous_total_clicks, property_quota } }. ";
    protected override Dictionary<string, object> ToolParameters => PageGa4ChatToolSchemas.PeriodAndLimit;
    protected override Task<string> ExecuteQueryAsync(ChatToolExecutionContext context, JsonElement arguments, CancellationToken cancellationToken) => QueryService.ExecuteLinksAsync(context, arguments, cancellationToken);
}
