/*
 * Base class shared by every chat reply type, so send, cancel, poll, configuration and
 * stream-event payloads all carry the same usage, context-trimming and rate-limit fields.
 */
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.Chat;

/// <summary>
/// Abstract, so it is only sent as one of its derived types; the nullable flags let a reply leave
/// them unset rather than false.
/// </summary>
public abstract class ChatUsageResponse
{
    /// <summary>
    /// The latest usage known for the current conversation.
    /// </summary>
    public AiChatUsage Usage { get; set; }

    /// <summary>
    /// Whether <see cref="Usage"/> is complete.
    /// </summary>
    public bool? UsageIsComplete { get; set; }

    /// <summary>
    /// Whether context trimming changed this execution's persisted context.
    /// </summary>
    public bool? ContextCompacted { get; set; }

    /// <summary>
    /// Latest provider rate-limit telemetry from this request.
    /// </summary>
    public RateLimit RateLimit { get; set; }

    /// <summary>The UTC time at which <see cref="RateLimit"/> was observed.</summary>
    public DateTimeOffset? RateLimitObservedAt { get; set; }
}
