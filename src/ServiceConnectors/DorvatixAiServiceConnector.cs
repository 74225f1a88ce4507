/*
 * Connects the editor to a remote chat service in two ways: stateless or streamed chat completions
 * that carry the caller's whole conversation, and plain or streamed text suggestions built from a
 * prompt context. Before any chat call, the active model profile is fetched from its own endpoint
 * and validated. It is then held on the instance together with a matching local token estimator,
 * and mirrored into a process-wide cache keyed by a hash of the endpoints and API key. Chat
 * requests go out as JSON carrying the profile's configuration id. Failures are read from the
 * error body and rethrown as AiChatProviderException with a common code, and a
 * model_configuration_changed error drops the cached profile. Streamed chat is read as server-sent
 * events and turned into text deltas that end in one completed response.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.OpenAI.Services;
using Dorvatix.CMS.AiAssistant.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using TextSuggestions = Dorvatix.CMS.AiAssistant.TextSuggestions;
using EPiServer.Logging;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors
{
    /// <summary>
    /// Each instance keeps its own active profile and estimator, while the profile cache is static
    /// and shared by every instance in the process.
    /// </summary>
    public class DorvatixAiServiceConnector : ApiServiceBase, IAiChatStreamingConnector, IAiChatStatelessConnector, IAiModelProfileConnector, IAiServiceConnector
    {
        /// <summary>
        /// Web defaults write camelCase property names and read case-insensitively; used for
        /// outgoing chat bodies, stream events and error-body fragments, while successful
        /// non-stream responses go through UnifiedJsonSerializer instead.
        /// </summary>
        private static readonly JsonSerializerOptions ChatJsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        /// <summary>
        /// Shared across all connector instances; entries are separated by GetModelProfileCacheKey,
        /// so connectors pointed at different endpoints or keys never see each other's profile.
        /// </summary>
        private static readonly MemoryCache ModelProfileCache = new MemoryCache(new MemoryCacheOptions());
        /// <summary>
        /// Applied both when the entry is first created and on every Set in UpdateModelProfile, so
        /// each successful prepare restarts the five-minute window; for example, a fetch at minute
        /// 0 and another prepare at minute 4 keep the entry until minute 9.
        /// </summary>
        private static readonly TimeSpan ModelProfileCacheDuration = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Null until PrepareModelProfileAsync or UpdateModelProfile succeeds; MaxOutputTokens and
        /// EstimateInputTokens throw context_estimation_unavailable while it is null.
        /// </summary>
        private AiModelProfile _modelProfile;
        /// <summary>
        /// Always assigned together with _modelProfile and cleared together with it in
        /// RefreshModelProfileAsync, so the chat methods treat either being null as "not prepared".
        /// </summary>
        private IChatInputTokenEstimator _inputTokenEstimator;
        private Prompts.IPromptRenderer _promptRenderer;
        private IChatInputTokenEstimatorResolver _chatInputTokenEstimatorResolver;
        /// <summary>
        /// Created on first use by the Logger property.
        /// </summary>
        private ILogger _logger;
/// <summary>The maximum output length reported by the model profile returned by Service.</summary>
public int MaxOutputTokens => _modelProfile?.MaxOutputTokens is > 0 and var maximum ? maximum : throw new AiChatProviderException("context_estimation_unavailable", "max_output_tokens_not_reported");

/// <summary>Estimates the input tokens on this machine using model metadata supplied by Service.</summary>
public AiChatInputEstimate EstimateInputTokens(AiChatRequest request, AiChatUsageBaseline baseline)
{
    // Both checks throw the same code, so callers can treat a missing profile and an unsupported
    // model alike.
    var profile = _modelProfile ?? throw new AiChatProviderException("context_estimation_unavailable", "model_profile_not_loaded");
    var estimator = _inputTokenEstimator ?? throw new AiChatProviderException("context_estimation_unavailable", "unsupported_model_estimator");
    // The key joins a fixed source name with the configuration id, so a changed hosted
    // configuration gives the estimator a different key.
    var modelKey = ChatInputTokenEstimatorResolver.GetModelKey("dorvatix-service", profile.ConfigurationId);
    return estimator.Estimate(request, baseline, modelKey);
}

/// <summary>Loads the currently hosted model profile from Service before local estimation starts.</summary>
public async Task PrepareModelProfileAsync(CancellationToken cancellationToken)
{
    // Computed from the current options on each call, so changing the URLs or API key makes the
    // next call miss and fetch again.
    var cacheKey = GetModelProfileCacheKey();
    // The outer validation covers values that reached the cache through UpdateModelProfile's Set
    // rather than through this factory.
    var modelProfile = RequireUsableModelProfile(await ModelProfileCache.GetOrCreateAsync(cacheKey, async entry =>
    {
        // Absolute expiry counted from creation, not from last access.
        entry.AbsoluteExpirationRelativeToNow = ModelProfileCacheDuration;
        // A GET to the profile URL: the empty route is ignored because endpointUrl is given, and
        // the user header is left off because this request is not made for a chat user.
        return RequireUsableModelProfile(await SendChatRequestAsync<ChatApiModels.AiModelProfile>(HttpMethod.Get, string.Empty, body: null, chatUserId: null, cancellationToken: cancellationToken, endpointUrl: Options.AiAssistantOptions.ModelProfileApiUrl, includeChatUserId: false));
    }));
    // Goes through UpdateModelProfile so the estimator is resolved and the cache entry is
    // rewritten; an unsupported provider/model throws here and leaves the previous state
    // unchanged.
    UpdateModelProfile(new AiModelProfile(modelProfile.Provider, modelProfile.Model, modelProfile.ConfigurationId, modelProfile.MaxOutputTokens));
}

/// <summary>
/// Rejects a null profile, any blank provider, model or configuration id, and a max output that is
/// missing, zero or negative; used both before caching and on values read from the cache.
/// </summary>
private static ChatApiModels.AiModelProfile RequireUsableModelProfile(ChatApiModels.AiModelProfile profile)
{
    if (profile is null
        || string.IsNullOrWhiteSpace(profile.Provider)
        || string.IsNullOrWhiteSpace(profile.Model)
        || string.IsNullOrWhiteSpace(profile.ConfigurationId)
        || profile.MaxOutputTokens is not > 0)
    {
        throw new AiChatProviderException("context_estimation_unavailable", "invalid_model_profile");
    }

    return profile;
}

/// <summary>Activates the managed AI model profile and its local token estimator.</summary>
public bool UpdateModelProfile(AiModelProfile profile)
{
    // The estimator is resolved before any field changes, so an unsupported model throws without
    // replacing the active profile.
    var resolvedEstimator = _chatInputTokenEstimatorResolver.Resolve(profile.Provider, profile.Model);
    if (resolvedEstimator is null)
    {
        throw new AiChatProviderException("context_estimation_unavailable", "unsupported_model_estimator:" + profile.Provider + ":" + profile.Model);
    }

    // False on the first load because no earlier profile exists; true only when an existing
    // profile had a different configuration id, e.g. "cfg-a" replaced by "cfg-b".
    var modelConfigurationChanged = _modelProfile is not null && _modelProfile.ConfigurationId != profile.ConfigurationId;
    // A fresh copy is stored, so later changes to the caller's object do not affect the active
    // profile.
    _modelProfile = new AiModelProfile(profile.Provider, profile.Model, profile.ConfigurationId, profile.MaxOutputTokens);
    _inputTokenEstimator = resolvedEstimator;
    // Mirrors the profile into the shared cache so other instances with the same options reuse it,
    // and restarts its expiry.
    ModelProfileCache.Set(GetModelProfileCacheKey(), new ChatApiModels.AiModelProfile
    {
        Provider = profile.Provider,
        Model = profile.Model,
        ConfigurationId = profile.ConfigurationId,
        MaxOutputTokens = profile.MaxOutputTokens
    }, ModelProfileCacheDuration);
    return modelConfigurationChanged;
}

/// <summary>Bypasses the connector cache and preloads the latest active managed model profile.</summary>
public async Task<bool> RefreshModelProfileAsync(CancellationToken cancellationToken)
{
    // Captured before the reset because UpdateModelProfile, reached through
    // PrepareModelProfileAsync, sees a null profile and so always reports no change.
    var previousConfigurationId = _modelProfile?.ConfigurationId;
    // Removing the entry forces PrepareModelProfileAsync to fetch from the service instead of
    // reusing a cached copy.
    ModelProfileCache.Remove(GetModelProfileCacheKey());
    // If the fetch below throws, both fields stay null and the next chat call tries to prepare
    // again.
    _modelProfile = null;
    _inputTokenEstimator = null;
    await PrepareModelProfileAsync(cancellationToken);
    // True only when a profile existed before and the fetched one has a different configuration
    // id; the first load returns false.
    return previousConfigurationId is not null && previousConfigurationId != _modelProfile?.ConfigurationId;
}

/// <summary>Sends a caller-supplied context snapshot to Service for stateless model completion.</summary>
public async Task<AiChatResponse> CompleteChatAsync(AiChatRequest request, CancellationToken cancellationToken = default)
{

    // Lazily loads the profile on first use; once both fields are set, later calls reuse them even
    // after the cache entry expires.
    if (_modelProfile is null || _inputTokenEstimator is null)
    {
        await PrepareModelProfileAsync(cancellationToken);
    }

    // The body carries the active configuration id, and the items are copied field by field. Tool
    // parameter objects are turned into JsonElement with the same Web options used for the body.
    var body = new ChatApiModels.CompleteChatRequest
    {
        RequestId = request.RequestId,
        ModelConfigurationId = _modelProfile!.ConfigurationId,
        Items = request.Items.Select(item => new ChatApiModels.AiChatConversationItem
        {
            Id = item.Id,
            Type = item.Type,
            Role = item.Role,
            Text = item.Text,
            CallId = item.CallId,
            Name = item.Name,
            Arguments = item.Arguments,
            Output = item.Output,
            ResponseId = item.ResponseId,
            RawJson = item.RawJson
        }).ToArray(),
        Instructions = request.Instructions,
        RepairInstructions = request.RepairInstructions,
        ToolOutputs = request.ToolOutputs.Select(output => new ChatApiModels.AiChatToolOutput
        {
            CallId = output.CallId,
            Output = output.Output
        }).ToArray(),
        Tools = request.Tools.Select(tool => new ChatApiModels.AiChatToolDefinition
        {
            Name = tool.Name,
            Description = tool.Description,
            Parameters = JsonSerializer.SerializeToElement(tool.Parameters, ChatJsonOptions)
        }).ToArray()
    };

    ChatApiModels.AiChatResponse result;
    try
    {
        // Posts to the chat URL with "Reply" appended; error statuses arrive here already
        // converted by ThrowChatError.
        result = await SendChatRequestAsync<ChatApiModels.AiChatResponse>(HttpMethod.Post, "Reply", body, request.ChatUserId, cancellationToken);
    }
    catch (AiChatProviderException exception) when (exception.ErrorCode == "model_configuration_changed")
    {
        // Only the cache entry is dropped; the instance fields keep the old profile, so the lazy
        // check above does not refetch until RefreshModelProfileAsync or UpdateModelProfile is
        // called.
        ModelProfileCache.Remove(GetModelProfileCacheKey());
        throw;
    }

    // Continuation items keep only id, type and raw JSON, and each is stamped with the response's
    // id rather than its own.
    return new AiChatResponse
    {
        ResponseId = result.ResponseId,
        Text = result.Text,
        IsRefusal = result.IsRefusal,
        ToolCalls = result.ToolCalls.Select(call => new AiChatToolCall
        {
            CallId = call.CallId,
            Name = call.Name,
            Arguments = call.Arguments
        }).ToList(),
        ContinuationItems = result.ContinuationItems.Select(item => new AiChatConversationItem
        {
            Id = item.Id,
            Type = item.Type,
            ResponseId = result.ResponseId,
            RawJson = item.RawJson
        }).ToList(),
        Usage = result.Usage is null ? null : new AiChatUsage
        {
            InputTokens = result.Usage.InputTokens,
            OutputTokens = result.Usage.OutputTokens,
            TotalTokens = result.Usage.TotalTokens
        }
    };
}

/// <summary>Sends the caller-supplied chat context to Service and returns normalized stream updates.</summary>
public async IAsyncEnumerable<AiChatStreamUpdate> StreamChatAsync(AiChatRequest request, [EnumeratorCancellation] CancellationToken cancellationToken = default)
{

    // Same lazy preparation as CompleteChatAsync; it runs only when the caller starts enumerating.
    if (_modelProfile is null || _inputTokenEstimator is null)
    {
        await PrepareModelProfileAsync(cancellationToken);
    }

    // Built exactly as in CompleteChatAsync, so both paths send the same request shape.
    var body = new ChatApiModels.CompleteChatRequest
    {
        RequestId = request.RequestId,
        ModelConfigurationId = _modelProfile!.ConfigurationId,
        Items = request.Items.Select(item => new ChatApiModels.AiChatConversationItem
        {
            Id = item.Id,
            Type = item.Type,
            Role = item.Role,
            Text = item.Text,
            CallId = item.CallId,
            Name = item.Name,
            Arguments = item.Arguments,
            Output = item.Output,
            ResponseId = item.ResponseId,
            RawJson = item.RawJson
        }).ToArray(),
        Instructions = request.Instructions,
        RepairInstructions = request.RepairInstructions,
        ToolOutputs = request.ToolOutputs.Select(output => new ChatApiModels.AiChatToolOutput
        {
            CallId = output.CallId,
            Output = output.Output
        }).ToArray(),
        Tools = request.Tools.Select(tool => new ChatApiModels.AiChatToolDefinition
        {
            Name = tool.Name,
            Description = tool.Description,
            Parameters = JsonSerializer.SerializeToElement(tool.Parameters, ChatJsonOptions)
        }).ToArray()
    };

    // Headers are read first and the body is read incrementally; this method owns the response and
    // disposes it when enumeration ends or is abandoned.
    using var response = await SendChatStreamRequestAsync(body, request.ChatUserId, cancellationToken).ConfigureAwait(false);
    if (!response.IsSuccessStatusCode)
    {
        // The error body is parsed by the same helpers as the non-stream path, and the profile is
        // only looked for when the code says the configuration changed.
        var responseBody = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        var errorCode = TryGetErrorCode(responseBody);
        var currentModelProfile = errorCode == "model_configuration_changed"
            ? TryGetModelProfile(responseBody)
            : null;
        var reason = TryGetErrorReason(responseBody);
        var usage = TryGetErrorUsage(responseBody);
        if (errorCode == "model_configuration_changed")
        {
            // Unlike the non-stream helper, this path clears the cached profile itself before
            // throwing.
            ModelProfileCache.Remove(GetModelProfileCacheKey());
        }

        // ThrowChatError always throws, so reading never continues past a non-success status.
        ThrowChatError(response.StatusCode, errorCode, currentModelProfile, reason, usage);
    }

    await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
    // Disposing the stream on cancellation wakes a pending read; ReadLineAsync then turns the
    // resulting disposal or IO error into OperationCanceledException.
    using var registration = cancellationToken.Register(stream.Dispose);
    using var reader = new StreamReader(stream);
    // Holds the name from the last "event: " line until a blank line ends that event; for example
    // "event: delta", then "data: {...}", then an empty line yields one delta and resets the name.
    string currentEventName = null;
    AiChatResponse completedResponse = null;
    string line;
    // ReadLineAsync returns null at end of stream, which ends the loop.
    while ((line = await ReadLineAsync(reader, cancellationToken, response.StatusCode).ConfigureAwait(false)) is not null)
    {
        if (line.StartsWith("event: ", StringComparison.Ordinal))
        {
            currentEventName = line["event: ".Length..];
            continue;
        }

        if (!line.StartsWith("data: ", StringComparison.Ordinal))
        {
            // Blank lines close an event; other lines that are neither "event: " nor "data: " are
            // skipped.
            if (string.IsNullOrWhiteSpace(line))
            {
                currentEventName = null;
            }
            continue;
        }

        // A data line that is not valid JSON, or is the JSON null, ends the stream with
        // invalid_stream_event.
        var streamEvent = DeserializeStreamEvent(line["data: ".Length..], response.StatusCode);
        // An explicit event name takes precedence over the type field inside the JSON.
        var eventName = currentEventName ?? streamEvent.Type;
        switch (eventName)
        {
            case "delta":
                // Empty deltas are dropped, so callers never receive an update without text.
                if (!string.IsNullOrEmpty(streamEvent.Text))
                {
                    yield return new AiChatStreamUpdate { TextDelta = streamEvent.Text };
                }
                break;
            // A completed event without a response body matches no case and reading continues; if
            // the stream then ends, response_incomplete is thrown below.
            case "completed" when streamEvent.Response is not null:
                completedResponse = MapStreamResponse(streamEvent.Response);
                yield return new AiChatStreamUpdate { CompletedResponse = completedResponse };
                // Stops reading right after the completed response, even if more lines follow.
                yield break;
            case "failed":
            {
                // Out-of-range or missing status codes become 502; for example a reported 429 with
                // no known error code maps to rate_limited, while a missing status with no known
                // code maps to provider_error.
                var statusCode = streamEvent.StatusCode is >= 100 and <= 599 ? streamEvent.StatusCode.Value : (int)HttpStatusCode.BadGateway;
                if (streamEvent.ErrorCode == "model_configuration_changed")
                {
                    // Clears the cached profile, matching the behaviour for HTTP-level errors.
                    ModelProfileCache.Remove(GetModelProfileCacheKey());
                }
                // Usage from the failed event is passed along so callers can still account for
                // tokens spent before the failure.
                throw new AiChatProviderException(
                    MapServiceErrorCode((HttpStatusCode)statusCode, streamEvent.ErrorCode),
                    OpenAiService.SanitizeDiagnostic(streamEvent.Reason ?? streamEvent.ErrorCode),
                    (HttpStatusCode)statusCode,
                    usage: streamEvent.Usage is null ? null : new AiChatUsage { InputTokens = streamEvent.Usage.InputTokens, OutputTokens = streamEvent.Usage.OutputTokens, TotalTokens = streamEvent.Usage.TotalTokens });
            }
        }
    }

    // Reached only when the stream ended without a usable completed event.
    if (completedResponse is null)
    {
        throw new AiChatProviderException("response_incomplete", "missing_completed_response", response.StatusCode);
    }
}

/// <summary>
/// Unlike SendChatRequestAsync, the caller receives the response undisposed and without a status
/// check, because the body must stay open for streaming.
/// </summary>
private async Task<HttpResponseMessage> SendChatStreamRequestAsync(object requestBody, string chatUserId, CancellationToken cancellationToken)
{
    var httpClient = GetHttpClient();
    // Falls back to the current principal's id when the caller gives no chat user.
    var userId = string.IsNullOrWhiteSpace(chatUserId) ? PrincipalHelpers.GetUserId() : chatUserId;
    // Trimming the trailing slash means a base URL with or without one both yield a single slash
    // before Reply/Stream.
    using var request = new HttpRequestMessage(HttpMethod.Post, Options.AiAssistantOptions.ChatApiUrl.TrimEnd('/') + "/Reply/Stream")
    {
        Content = new StringContent(JsonSerializer.Serialize(requestBody, ChatJsonOptions), Encoding.UTF8, "application/json")
    };
    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
    if (!string.IsNullOrWhiteSpace(userId))
    {
        // Base64 of the UTF-8 bytes keeps non-ASCII ids header-safe; for example "ab" is sent as
        // "YWI=".
        request.Headers.TryAddWithoutValidation("x-chat-user-id", Convert.ToBase64String(Encoding.UTF8.GetBytes(userId)));
    }

    try
    {
        // ResponseHeadersRead returns as soon as headers arrive, leaving the body unread for the
        // event loop.
        return await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
    }
    catch (HttpRequestException exception)
    {
        // Connection failures become provider_error; cancellation exceptions are not caught and
        // pass through unchanged.
        throw new AiChatProviderException("provider_error", "service_unreachable", exception.StatusCode);
    }
}

private static ChatApiModels.AiChatStreamEvent DeserializeStreamEvent(string json, HttpStatusCode statusCode)
{
    try
    {
        // The JSON null turns into a JsonException so it is reported the same way as malformed
        // JSON.
        return JsonSerializer.Deserialize<ChatApiModels.AiChatStreamEvent>(json, ChatJsonOptions) ?? throw new JsonException("The stream event was empty.");
    }
    catch (JsonException)
    {
        throw new AiChatProviderException("provider_error", "invalid_stream_event", statusCode);
    }
}

/// <summary>
/// Wraps ReadLineAsync, which is called without a token, so cancellation is checked before and
/// after each read.
/// </summary>
private static async Task<string> ReadLineAsync(StreamReader reader, CancellationToken cancellationToken, HttpStatusCode statusCode)
{
    cancellationToken.ThrowIfCancellationRequested();
    try
    {
        // A read blocked on the network can only be interrupted by the stream disposal registered
        // in StreamChatAsync.
        var line = await reader.ReadLineAsync().ConfigureAwait(false);
        cancellationToken.ThrowIfCancellationRequested();
        return line;
    }
    catch (Exception exception) when ((exception is ObjectDisposedException or IOException) && cancellationToken.IsCancellationRequested)
    {
        // An error raised while cancellation is pending is treated as caused by the disposal and
        // reported as cancellation.
        throw new OperationCanceledException(cancellationToken);
    }
    catch (IOException) when (!cancellationToken.IsCancellationRequested)
    {
        // An IO failure without cancellation means the connection broke mid-stream, reported like
        // a stream that ended without completion.
        throw new AiChatProviderException("response_incomplete", "missing_completed_response", statusCode);
    }
}

/// <summary>
/// Same mapping as the tail of CompleteChatAsync, so streamed and whole responses reach callers in
/// the same shape.
/// </summary>
private static AiChatResponse MapStreamResponse(ChatApiModels.AiChatResponse response)
    => new()
    {
        ResponseId = response.ResponseId,
        Text = response.Text,
        IsRefusal = response.IsRefusal,
        ToolCalls = response.ToolCalls.Select(call => new AiChatToolCall
        {
            CallId = call.CallId,
            Name = call.Name,
            Arguments = call.Arguments
        }).ToList(),
        ContinuationItems = response.ContinuationItems.Select(item => new AiChatConversationItem
        {
            Id = item.Id,
            Type = item.Type,
            ResponseId = response.ResponseId,
            RawJson = item.RawJson
        }).ToList(),
        Usage = response.Usage is null ? null : new AiChatUsage
        {
            InputTokens = response.Usage.InputTokens,
            OutputTokens = response.Usage.OutputTokens,
            TotalTokens = response.Usage.TotalTokens
        }
    };

private string GetModelProfileCacheKey()
{
    // Newline separators keep the three values distinct, so a change in any one of the URLs or the
    // API key gives a different key.
    var source = $"{Options.AiAssistantOptions.ChatApiUrl}\n{Options.AiAssistantOptions.ModelProfileApiUrl}\n{Options.AiAssistantOptions.ApiKey}";
    // Hashing yields a fixed 64-character hex string and keeps the API key itself out of the cache
    // key.
    var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
    return "DorvatixAiService.ChatModelProfile:" + hash;
}

/// <summary>
/// A full endpointUrl overrides the chat URL and route; includeChatUserId false suppresses the user
/// header entirely, even when chatUserId is given.
/// </summary>
private async Task<T> SendChatRequestAsync<T>(HttpMethod method, string route, object body, string chatUserId, CancellationToken cancellationToken, string endpointUrl = null, bool includeChatUserId = true)
{
    var httpClient = GetHttpClient();
    // The user id is null when the header is excluded; otherwise the given id is used, or the
    // current principal's id when it is blank.
    var userId = includeChatUserId ? string.IsNullOrWhiteSpace(chatUserId) ? PrincipalHelpers.GetUserId() : chatUserId : null;
    var requestUrl = endpointUrl ?? (string.IsNullOrEmpty(route)
        ? Options.AiAssistantOptions.ChatApiUrl
        : Options.AiAssistantOptions.ChatApiUrl.TrimEnd('/') + "/" + route);
    using var request = new HttpRequestMessage(method, requestUrl)
    {
        Headers =
        {
            { "Accept", "application/json" }
        }
    };
    if (!string.IsNullOrWhiteSpace(userId))
    {
        request.Headers.TryAddWithoutValidation("x-chat-user-id", Convert.ToBase64String(Encoding.UTF8.GetBytes(userId)));
    }

    // GET requests pass a null body and are sent with no content.
    if (body is not null)
    {
        request.Content = new StringContent(JsonSerializer.Serialize(body, ChatJsonOptions), Encoding.UTF8, "application/json");
    }

    HttpResponseMessage response;
    try
    {
        response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }
    catch (HttpRequestException exception)
    {
        throw new AiChatProviderException("provider_error", "service_unreachable", exception.StatusCode);
    }

    // The response is disposed on every exit, including the throw from ThrowChatError.
    using (response)
    {
        if (!response.IsSuccessStatusCode)
        {
            var responseBody = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            var errorCode = TryGetErrorCode(responseBody);
            var currentModelProfile = errorCode == "model_configuration_changed"
                ? TryGetModelProfile(responseBody)
                : null;
            var reason = TryGetErrorReason(responseBody);
            var usage = TryGetErrorUsage(responseBody);

            // Always throws; the non-stream path does not clear the profile cache here, and
            // CompleteChatAsync does that itself.
            ThrowChatError(response.StatusCode, errorCode, currentModelProfile, reason, usage);
        }

        // With 204 or T of object the body is never read and default, which is null for reference
        // types, is returned.
        if (response.StatusCode == HttpStatusCode.NoContent || typeof(T) == typeof(object))
        {
            return default;
        }

        var responseContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        T result;
        try
        {
            // Malformed JSON and a null result both end as invalid_chat_response, so callers never
            // receive a null.
            result = UnifiedJsonSerializer.Deserialize<T>(responseContent);
        }
        catch (JsonException)
        {
            throw new AiChatProviderException("provider_error", "invalid_chat_response", response.StatusCode);
        }

        if (result is null)
        {
            throw new AiChatProviderException("provider_error", "invalid_chat_response", response.StatusCode);
        }

        return result;
    }
}

/// <summary>
/// Returns the string "code" property of an object body; a body that is not JSON, not an object, or
/// has a non-string code yields null instead of throwing.
/// </summary>
internal static string TryGetErrorCode(string body)
{
    try
    {
        using var document = JsonDocument.Parse(body);
        return document.RootElement.ValueKind == JsonValueKind.Object
            && document.RootElement.TryGetProperty("code", out var code)
            && code.ValueKind == JsonValueKind.String
            ? code.GetString()
            : null;
    }
    catch (JsonException)
    {
        return null;
    }
}

/// <summary>
/// Same rules as TryGetErrorCode, for the "reason" property.
/// </summary>
private static string TryGetErrorReason(string body)
{
    try
    {
        using var document = JsonDocument.Parse(body);
        return document.RootElement.ValueKind == JsonValueKind.Object
            && document.RootElement.TryGetProperty("reason", out var reason)
            && reason.ValueKind == JsonValueKind.String
            ? reason.GetString()
            : null;
    }
    catch (JsonException)
    {
        return null;
    }
}

/// <summary>
/// Any "usage" property is deserialized; a shape that does not fit gives null, and so does a JSON
/// null.
/// </summary>
private static ChatApiModels.AiChatUsage TryGetErrorUsage(string body)
{
    try
    {
        using var document = JsonDocument.Parse(body);
        return document.RootElement.ValueKind == JsonValueKind.Object
            && document.RootElement.TryGetProperty("usage", out var usage)
                ? JsonSerializer.Deserialize<ChatApiModels.AiChatUsage>(usage.GetRawText(), ChatJsonOptions)
                : null;
    }
    catch (JsonException)
    {
        return null;
    }
}


/// <summary>
/// Applies the same validity rules as RequireUsableModelProfile but returns null instead of
/// throwing, so a missing or incomplete profile in an error body never hides the original error.
/// </summary>
internal static AiModelProfile TryGetModelProfile(string body)
{
    try
    {
        using var document = JsonDocument.Parse(body);
        if (document.RootElement.ValueKind != JsonValueKind.Object
            || !document.RootElement.TryGetProperty("modelProfile", out var profileElement))
        {
            return null;
        }
        var profile = JsonSerializer.Deserialize<ChatApiModels.AiModelProfile>(profileElement.GetRawText(), ChatJsonOptions);
        return profile is not null
            && !string.IsNullOrWhiteSpace(profile.Provider)
            && !string.IsNullOrWhiteSpace(profile.Model)
            && !string.IsNullOrWhiteSpace(profile.ConfigurationId)
            && profile.MaxOutputTokens is > 0
            ? new AiModelProfile(profile.Provider, profile.Model, profile.ConfigurationId, profile.MaxOutputTokens)
            : null;
    }
    catch (JsonException)
    {
        return null;
    }
}

/// <summary>
/// Always throws. A 401 or 403 becomes unauthorized unless the code is chat_user_required, which
/// goes on to the general mapping. A 402 becomes token_limit, and everything else is mapped by
/// MapServiceErrorCode.
/// </summary>
private void ThrowChatError(HttpStatusCode statusCode, string errorCode, AiModelProfile currentModelProfile = null, string reason = null, ChatApiModels.AiChatUsage usage = null)
{
    var usageAccess = statusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden;
    // A 403 with chat_user_required therefore becomes chat_user_identity_required rather than
    // unauthorized.
    if (usageAccess && errorCode != "chat_user_required")
    {
        throw new AiChatProviderException("unauthorized", "service_unauthorized", statusCode);
    }

    if (statusCode == HttpStatusCode.PaymentRequired)
    {
        throw new AiChatProviderException("token_limit", "service_payment_required", statusCode);
    }

    var mappedCode = MapServiceErrorCode(statusCode, errorCode);
    // The reason is preferred over the code as diagnostic; when nothing usable is left, the status
    // is used, e.g. "service_http_503".
    var diagnostic = OpenAiService.SanitizeDiagnostic(reason ?? errorCode) ?? "service_http_" + ((int)statusCode).ToString(CultureInfo.InvariantCulture);
    // The profile from the error body rides on the exception so callers can switch models without
    // another fetch.
    throw new AiChatProviderException(mappedCode, diagnostic, statusCode, currentModelProfile: currentModelProfile, usage: usage is null ? null : new AiChatUsage
    {
        InputTokens = usage.InputTokens,
        OutputTokens = usage.OutputTokens,
        TotalTokens = usage.TotalTokens
    });
}

/// <summary>
/// Known service codes win over the status; for example a 429 with context_length_exceeded maps to
/// context_limit_exceeded. Only unknown or missing codes fall back to status: 429 gives
/// rate_limited, 408 or 504 give request_timeout, anything else gives provider_error.
/// </summary>
internal static string MapServiceErrorCode(HttpStatusCode statusCode, string errorCode)
    => errorCode switch
    {
        "chat_user_required" => "chat_user_identity_required",
        "chat_service_busy" => "system_queue_full",
        "rate_limited" => "rate_limited",
        "context_limit_exceeded" or "context_length_exceeded" => "context_limit_exceeded",
        "model_configuration_changed" => "model_configuration_changed",
        "response_incomplete" => "response_incomplete",
        "request_timeout" => "request_timeout",
        "empty_response" => "empty_response",
        "invalid_ai_output" => "invalid_ai_output",
        _ when statusCode == HttpStatusCode.TooManyRequests => "rate_limited",
        _ when statusCode is HttpStatusCode.RequestTimeout or HttpStatusCode.GatewayTimeout => "request_timeout",
        _ => "provider_error"
    };

#nullable enable

        /// <summary>
        /// No profile is loaded here; it is fetched lazily on the first chat call or through
        /// PrepareModelProfileAsync.
        /// </summary>
        public DorvatixAiServiceConnector(DorvatixOptions options, AiAssistantHttpClientFactory httpClientFactory, Prompts.IPromptRenderer promptRenderer,  ILocalizationService localizationService, IChatInputTokenEstimatorResolver chatInputTokenEstimatorResolver) 
            : base(options, httpClientFactory, localizationService)
        {
            _promptRenderer = promptRenderer;
            _chatInputTokenEstimatorResolver = chatInputTokenEstimatorResolver;
        }

        /// <summary>
        /// Created once on first access and named after the connector interface rather than this
        /// class.
        /// </summary>
        protected ILogger Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(IAiServiceConnector)));

        public virtual string DisplayName => "Dorvatix AI Service Connector";
        /// <summary>
        /// Only the presence of an API key is checked; the endpoint URLs are not.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrEmpty(Options.AiAssistantOptions.ApiKey);

        /// <summary>
        /// Relays the service's event stream to the editor byte for byte and returns true once the
        /// upstream body ends. A non-success status writes one localized error into the same
        /// response and returns false.
        /// </summary>
        public virtual async Task<bool> SuggestTextAsStreamAsync(HttpResponse httpResponse, Prompts.PromptContext promptContext, CancellationToken cancellationToken = default)
        {
            var httpClient = GetHttpClient(promptContext.UserEmailOrUsername);
            var outputStream = httpResponse.Body;

            // Set before any body bytes are written, since headers go out with the first write.
            httpResponse.ContentType = "text/event-stream";

            var request = new HttpRequestMessage(HttpMethod.Post, Options.AiAssistantOptions.SuggestTextAsStreamApiUrl)
            {
                Headers =
                {
                    { "Accept", "text/event-stream" }
                },
                Content = CreateStringContent(CreateAiServiceRequestModel(promptContext))
            };

            // Headers-only completion lets chunks be forwarded while the service is still
            // producing them.
            using (var responseMessage = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                if (responseMessage.IsSuccessStatusCode)
                {
                    var bufferSize = 1024;
                    var responseStream = await responseMessage.Content.ReadAsStreamAsync(cancellationToken);
                    var buffer = new byte[bufferSize];

                    try
                    {
                        int read;
                        // Each chunk of up to 1024 bytes is written and flushed at once so the
                        // editor sees text as it arrives instead of when the buffer fills.
                        while ((read = await responseStream.ReadAsync(buffer, cancellationToken)) > 0)
                        {
                            await httpResponse.Body.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                            await httpResponse.Body.FlushAsync(cancellationToken);
                        }
                        return true;
                    }
                    finally
                    {
                        if(responseStream != null) 
                            await responseStream.DisposeAsync();
                    }
                }
                else
                {
                    // The error goes into the same event-stream body the editor is already
                    // reading, rather than as an HTTP error status.
                    await WriteErrorMessageToStreamAsync(outputStream, GetLocalizedErrorMessage(responseMessage));
                    return false;
                }
            }
        }

        /// <summary>
        /// Never throws on an HTTP error status; failures come back as a response carrying the
        /// status code and a localized message.
        /// </summary>
        public virtual async Task<TextSuggestions.SuggestTextResponse> SuggestTextAsync(Prompts.PromptContext promptContext, CancellationToken cancellationToken = default)
        {
            var httpClient = GetHttpClient(promptContext.UserEmailOrUsername);

            var request = new HttpRequestMessage(HttpMethod.Post, Options.AiAssistantOptions.SuggestTextApiUrl)
            {
                Headers =
                {
                    { "Accept", "application/json" },
                    { "ContentType", "application/json" }
                },
                Content = CreateStringContent(CreateAiServiceRequestModel(promptContext))
            };

            using (var responseMessage = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                if (responseMessage.IsSuccessStatusCode)
                {
                    // A body that deserializes to null yields an empty response instead of null.
                    return UnifiedJsonSerializer.Deserialize<TextSuggestions.SuggestTextResponse>(
                        await responseMessage.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false)) ?? new TextSuggestions.SuggestTextResponse();
                }
                return new TextSuggestions.SuggestTextResponse
                {
                    HttpStatusCode = responseMessage.StatusCode,
                    ErrorMessage = GetLocalizedErrorMessage(responseMessage)
                };
            }
        }        

        protected virtual StringContent CreateStringContent(AiServiceRequestModel model)
        {
            // Uses the shared JsonSettings options, not the chat Web options, so suggestion
            // requests may be named differently on the wire.
            return new StringContent(JsonSerializer.Serialize(model, JsonSettings.JsonSerializerOptions), Encoding.UTF8, "application/json");
        }


        protected virtual string GetLocalizedErrorMessage(HttpResponseMessage httpResponseMessage)
        {
            // 401 and 403 both map to the no-subscription message, 402 to the token-limit message,
            // and every other status to a generic connection error.
            return httpResponseMessage.StatusCode switch
            {
                HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => LocalizationService.Translate(() => LocalizationResources.ServiceConnector.DorvatixAi.NoActiveSubscription),
                HttpStatusCode.PaymentRequired => LocalizationService.Translate(() => LocalizationResources.ServiceConnector.DorvatixAi.TokenLimitExceeded),
                _ => LocalizationService.Translate(() => LocalizationResources.ServiceConnector.DorvatixAi.ErrorConnectingToApiService),
            };
        }

        protected virtual Task WriteErrorMessageToStreamAsync(Stream stream, string message)
        {
            return StreamHelpers.WriteErrorMessageToStreamAsync(stream, message);
        }

        protected virtual AiServiceRequestModel CreateAiServiceRequestModel(Prompts.PromptContext promptContext)
        {
            // Instructions and content text are produced by the prompt renderer; the image,
            // instruction type, instruction and interactive flag are copied straight from the
            // context.
            return new AiServiceRequestModel
            {
                AiServiceType = promptContext.AiServiceType,
                Text = _promptRenderer.RenderInstructions(promptContext),
                Content = _promptRenderer.RenderContents(promptContext),
                Image = promptContext.Image,
                InstructionType = promptContext.InstructionType,
                Instruction = promptContext.Instruction,
                IsInteractive =promptContext.IsInteractive
            };
        }
    }
}
