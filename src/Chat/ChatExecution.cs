/*
 * Records for chat work: the queued item, with its lease and request context, a read-only status
 * snapshot, and a cancel result that may carry a Task<bool> to await.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

using System.Security.Claims;

internal sealed record ChatWorkItem(
    Guid ChatId,
    Guid SiteId,
    string Owner,
    Guid LeaseId,
    string Message,
    ChatPageContextRequest? PageContext,
    ClaimsPrincipal? Principal,
    ChatWorkKind Kind = ChatWorkKind.Message)
{
    /// <summary>
    /// Defaults to the positional SiteId, but an init override lets tools target a different site
    /// than the chat.
    /// </summary>
    public Guid ToolSiteId { get; init; } = SiteId;

    public ChatToolExecutionContextData ToolContextData { get; init; } =
        ChatToolExecutionContextData.Empty;

    /// <summary>
    /// RunContinuationsAsynchronously stops awaiting continuations from running inline on whichever
    /// thread completes this source.
    /// </summary>
    public TaskCompletionSource<bool> InputReady { get; init; } =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
}

internal sealed record ChatExecutionSnapshot(
    Guid ExecutionId,
    string Status,
    string? ErrorCode,
    string? Message,
    string? InputItemId,
    bool HasPendingUserInput,
    ChatWorkKind Kind,
    ChatUsageSnapshot? Usage);

internal sealed record ChatCancellationResult(
    string Status,
    bool WasQueued = false,
    Task<bool>? InputReady = null);
