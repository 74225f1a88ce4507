namespace Dorvatix.CMS.AiAssistant.Chat;

/// <summary>
/// Defines the exact transcript slice summarized for a compaction boundary.
/// </summary>
internal sealed record ConversationCompactionPlan(
    string SummaryInput,
    string CompactedThroughItemId,
    string? PreviousSummaryToShrink = null);
