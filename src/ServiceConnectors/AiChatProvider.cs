/*
 * Defines the exception raised when a provider cannot complete a chat request. It carries an error
 * code plus optional status, provider request id, token usage, rate-limit state with the time it
 * was observed, and the active model profile, along with the usage record itself.
 */
using System.Net;
using Dorvatix.CMS.AiAssistant.Settings;
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public sealed class AiChatProviderException(
    string errorCode,
    string? reason = null,
    HttpStatusCode? statusCode = null,
    string? providerRequestId = null,
    AiChatUsage? usage = null,
    RateLimit? rateLimit = null,
    DateTimeOffset? rateLimitObservedAt = null,
    AiModelProfile? currentModelProfile = null) : Exception("The AI provider could not complete the chat request.")
{
    public string ErrorCode { get; } = errorCode;
    public string? Reason
        { get; } = reason;
    public HttpStatusCode? StatusCode { get; } = statusCode;
    public string? ProviderRequestId { get; } = providerRequestId;
    public AiChatUsage? Usage { get; } = usage;
    public RateLimit? RateLimit { get; } = rateLimit;
    public DateTimeOffset? RateLimitObservedAt { get; } = rateLimitObservedAt;
    public AiModelProfile? CurrentModelProfile { get; } = currentModelProfile;
}

public sealed record AiChatUsage
{
    public long InputTokens { get; init; }
    public long OutputTokens { get; init; }
    public long TotalTokens { get; init; }
    /// <summary>
    /// Nullable counts let a provider that reports no cached or reasoning tokens be told apart from
    /// one reporting zero.
    /// </summary>
    public long? CachedInputTokens { get; init; }
    public long? ReasoningOutputTokens { get; init; }
}
