/*
 * Chat tool that lists files downloaded from the current page, with current and previous counts.
 * It uses the PeriodAndLimit schema, so the model sends a period plus a limit of 1 to 20 or null.
 * The raw argument element goes to ExecuteDownloadsAsync, and the base class supplies the rest of
 * the definition.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal sealed class PageGa4DownloadsChatTool : PageGa4ChatToolBase
{
    public PageGa4DownloadsChatTool(PageGa4InsightsChatService queryService)
        : base(queryService) { }

    protected override string ToolName => "get_current_page_ga4_downloads";

    protected override string ToolDescription =>
        "Read downloaded files and their download counts for a supported period. " +
        "Success data: { items: [{ file_name, url, current_downloads, previous_downloads }], metadata: { current_total_downloads, previous_total_downloads, property_quota } }. ";

    protected override Dictionary<string, object> ToolParameters => PageGa4ChatToolSchemas.PeriodAndLimit;

    protected override Task<string> ExecuteQueryAsync(
        ChatToolExecutionContext context,
        System.Text.Json.JsonElement arguments,
        CancellationToken cancellationToken)
    {
        return QueryService.ExecuteDownloadsAsync(context, arguments, cancellationToken);
    }
}
