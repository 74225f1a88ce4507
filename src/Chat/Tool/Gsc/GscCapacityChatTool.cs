/*
 * gsc_capacity: which synced Search Console date ranges and granularities the query_gsc tool can
 * use for the chat's site (GscCapacityService). Takes no arguments and returns no metrics.
 */
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Gsc;

/// <summary>
/// Chat tool that forwards every call to GscCapacityService with the chat's site id; it holds no
/// state of its own.
/// </summary>
internal sealed class GscCapacityChatTool(GscCapacityService capacityService) : IChatTool
{
    public string ChatToolGroup => ChatToolGroups.GoogleSearchConsole;

    public ChatToolScope Scope => ChatToolScopes.InspectGoogleSearchConsoleCapacity;

    /// <summary>
    /// A new definition is built on each read. The description is the only guide the model gets,
    /// and its success and failure shapes describe what GscCapacityService serializes.
    /// </summary>
    public AiChatToolDefinition Definition => new()
    {
        Name = GscChatConstants.CapacityToolName,
        Description = "List the already-synced Google Search Console date windows of the current CMS site per granularity (daily, weekly Monday-Sunday, monthly calendar-month), to choose a query_gsc range and granularity. Takes no arguments and returns no metrics. "
            + "Success: { \"status\": \"success\", \"granularities\": [{ \"granularity\", \"bucket\", \"available\", \"firstDate\", \"lastDate\", \"maximumWindowDays\" }] }; failure: { \"status\": \"error\", \"error\": \"<error code>\" }.",
        Parameters = ChatToolParameters.Empty!
    };

    /// <summary>
    /// The call's arguments are passed along, but the service never reads them, so whatever the
    /// model sends is ignored.
    /// </summary>
    public Task<string> ExecuteAsync(ChatToolExecutionContext context, AiChatToolCall call, CancellationToken cancellationToken)
        => capacityService.ExecuteAsync(context.SiteDefinitionId, call.Arguments, cancellationToken);
}
