/*
 * Sums token usage and keeps the newest rate limit across the model calls of one chat turn, then
 * freezes them into a snapshot that is copied onto a ChatUsageResponse. Callers call BeginCall
 * before each model call and RecordUsage with whatever usage that call reported. The gap between
 * attempted and reported counts decides whether the summed usage is complete. A rate limit
 * replaces the held one only when its observation time is not older.
 */
using System;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed record ChatUsageSnapshot(
    AiChatUsage Usage,
    bool? UsageIsComplete,
    bool? ContextCompacted,
    RateLimit RateLimit,
    DateTimeOffset? RateLimitObservedAt)
{
    public void ApplyTo(ChatUsageResponse response)
    {
        response.Usage = Usage;
        response.UsageIsComplete = UsageIsComplete;
        response.ContextCompacted = ContextCompacted;
        response.RateLimit = RateLimit;
        response.RateLimitObservedAt = RateLimitObservedAt;
    }
}

internal sealed class ChatUsageAccumulator
{
    private int _attemptedCalls;
    private int _reportedCalls;
    private AiChatUsage _usage;
    private bool _contextCompacted;
    private RateLimit _rateLimit;
    private DateTimeOffset? _rateLimitObservedAt;

    public void BeginCall() => _attemptedCalls++;

    public void RecordContextCompaction() => _contextCompacted = true;

    public void RecordUsage(AiChatUsage usage)
    {
        // A null usage still leaves the call counted by BeginCall, so the snapshot will report
        // usage as incomplete.
        if (usage is null)
        {
            return;
        }

        _reportedCalls++;
        // The first usage is stored as given. Later ones produce a new summed object. The optional
        // counts are only summed while both sides have values, and once they become null they stay
        // null. For example, cached 10 and then null gives null, and a later 5 still gives null.
        _usage = _usage is null
            ? usage
            : new AiChatUsage
            {
                InputTokens = _usage.InputTokens + usage.InputTokens,
                OutputTokens = _usage.OutputTokens + usage.OutputTokens,
                TotalTokens = _usage.TotalTokens + usage.TotalTokens,
                CachedInputTokens = _usage.CachedInputTokens is { } cached && usage.CachedInputTokens is { } otherCached
                    ? cached + otherCached
                    : null,
                ReasoningOutputTokens = _usage.ReasoningOutputTokens is { } reasoning && usage.ReasoningOutputTokens is { } otherReasoning
                    ? reasoning + otherReasoning
                    : null
            };
    }

    public void ObserveRateLimit(RateLimit rateLimit, DateTimeOffset? observedAt)
    {
        // Ignores a null limit, a missing time, or a time earlier than the one held. An equal time
        // replaces the held values.
        if (rateLimit is null ||
            observedAt is not { } observedTime ||
            (_rateLimitObservedAt is { } recordedTime && observedTime < recordedTime))
        {
            return;
        }

        // Copy the values instead of retaining the connector-owned response model.
        _rateLimit = new RateLimit
        {
            RemainingRequests = rateLimit.RemainingRequests,
            RemainingTokens = rateLimit.RemainingTokens,
            ResetRequests = rateLimit.ResetRequests,
            ResetTokens = rateLimit.ResetTokens
        };
        _rateLimitObservedAt = observedAt;
    }

    public ChatUsageSnapshot Snapshot(bool terminal = false)
    {
        // The value is null when no call began. For example, 3 calls begun and 2 reported gives
        // false.
        bool? usageIsComplete = _attemptedCalls == 0
            ? null
            : _attemptedCalls == _reportedCalls;
        // A complete response can still have removed an old developer item and
        // added a new summary, so protect over the current input is not proof
        // that no compaction happened during this turn. Abnormal exits can still
        // leave the transcript changed, but leave the value unset to avoid
        // overclaiming without a terminal response record.
        bool? contextCompacted = _contextCompacted
            ? true
            : terminal ? false : null;

        // The rate limit is copied again, so changes to the returned snapshot never reach the held
        // field.
        return new ChatUsageSnapshot(
            _usage,
            usageIsComplete,
            contextCompacted,
            _rateLimit is null
                ? null
                : new RateLimit
                {
                    RemainingRequests = _rateLimit.RemainingRequests,
                    RemainingTokens = _rateLimit.RemainingTokens,
                    ResetRequests = _rateLimit.ResetRequests,
                    ResetTokens = _rateLimit.ResetTokens
                },
            _rateLimitObservedAt);
    }
}
