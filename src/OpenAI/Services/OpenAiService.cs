/*
 * Sends chat conversations, with any tool definitions, to the provider's responses endpoint and
 * turns the replies into application response objects, either in one request or as a server-sent
 * event stream. Both paths build the same JSON body with CreateChatRequestBody, reject non-success
 * HTTP statuses through EnsureChatSuccessAsync, and finish in ParseChatResponse, which collects
 * text, tool calls, reasoning continuation items, usage and rate-limit headers. Every
 * provider-side failure is rethrown as AiChatProviderException with a mapped application error
 * code, a diagnostic filtered by SanitizeDiagnostic, the HTTP status, the request id and any
 * rate-limit data. Each call creates and disposes its own HttpClient from GetHttpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Services
{
    /// <summary>
    /// Chat calls go to the responses endpoint; the two path overrides below only supply relative
    /// paths for the base class.
    /// </summary>
    public class OpenAiService : OpenAiServiceBase
    {
        /// <summary>
        /// Compared against the provider error code in MapChatProviderErrorCode to produce the
        /// application code context_limit_exceeded.
        /// </summary>
        private const string ContextLengthExceededCode = "context_length_exceeded";
        /// <summary>
        /// Web defaults give camelCase names and case-insensitive matching, so streamed event
        /// payloads bind the same way as bodies read with ReadFromJsonAsync.
        /// </summary>
        private static readonly JsonSerializerOptions ChatJsonSerializerOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private ILocalizationService localizationService;

        /// <summary>
        /// Non-streaming path: one POST, then the whole body is parsed at once.
        /// </summary>
        public async Task<AiChatResponse> CompleteChatAsync(AiChatRequest request, string model, CancellationToken cancellationToken = default)
        {
            using var client = GetHttpClient();
            using var response = await client.PostAsJsonAsync(
                Options.OpenAi.ApiVersion + "/responses",
                CreateChatRequestBody(request, model, stream: false),
                cancellationToken);
            // Runs before the body is read, so an error body is never parsed as a normal response.
            await EnsureChatSuccessAsync(response, cancellationToken);
            OpenAiResponse result;
            try
            {
                result = await response.Content.ReadFromJsonAsync<OpenAiResponse>(cancellationToken);
            }
            catch (JsonException)
            {
                // A body that cannot bind still goes through the status-based mapping, so on a 200
                // this becomes provider_error with diagnostic invalid_response_body.
                throw CreateChatProviderException(response, new ErrorResponse { Code = "invalid_response_body" });
            }

            // A literal JSON null body deserializes to null instead of throwing, so it is handled
            // separately.
            if (result == null)
                throw CreateChatProviderException(response, new ErrorResponse { Code = "empty_response_body" });
            return ParseChatResponse(result, response);
        }

        /// <summary>
        /// Yields one rate-limit update first, then text deltas as they arrive, and ends after
        /// exactly one update carrying the completed response.
        /// </summary>
        public async IAsyncEnumerable<AiChatStreamUpdate> StreamChatAsync(
            AiChatRequest request,
            string model,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            using var client = GetHttpClient();
            using var requestMessage = new HttpRequestMessage(HttpMethod.Post, Options.OpenAi.ApiVersion + "/responses")
            {
                Content = JsonContent.Create(CreateChatRequestBody(request, model, stream: true))
            };
            // ResponseHeadersRead returns as soon as headers arrive, so events can be read while
            // the provider is still sending instead of after the full body is buffered.
            using var response = await client.SendAsync(
                requestMessage,
                HttpCompletionOption.ResponseHeadersRead,
                cancellationToken);
            await EnsureChatSuccessAsync(response, cancellationToken);
            // The observed time is stamped only when rate-limit headers exist, and the same
            // timestamp is reused for the final response and for every exception thrown below.
            var rateLimit = OpenAiChatMetadata.GetRateLimit(response.Headers);
            var rateLimitObservedAt = rateLimit == null ? default(DateTimeOffset?) : DateTimeOffset.UtcNow;
            yield return new AiChatStreamUpdate { RateLimit = rateLimit, RateLimitObservedAt = rateLimitObservedAt };

            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            // Disposing the stream on cancellation makes a pending read end instead of waiting for
            // the next event.
            using var registration = cancellationToken.Register(stream.Dispose);
            using var reader = new StreamReader(stream);
            var completed = false;
            while (true)
            {
                var line = await ReadLineAsync(reader, cancellationToken);
                // End of stream before response.completed counts as incomplete, not as success,
                // even if text deltas were already yielded.
                if (line == null)
                    throw new AiChatProviderException("response_incomplete", "missing_completed_event", response.StatusCode, GetChatRequestId(response), rateLimit: rateLimit, rateLimitObservedAt: rateLimitObservedAt);
                // Only server-sent event data lines carry payloads; event names, comments and
                // blank separator lines are skipped.
                if (!line.StartsWith("data:", StringComparison.Ordinal))
                    continue;
                // For "data: {...}" the prefix and leading spaces are removed, leaving "{...}".
                var payload = line.Substring("data:".Length).TrimStart();
                // The [DONE] sentinel is ignored; the loop ends only on response.completed or an
                // error.
                if (payload.Length == 0 || payload == "[DONE]")
                    continue;
                OpenAiResponseStreamEvent streamEvent;
                try
                {
                    streamEvent = JsonSerializer.Deserialize<OpenAiResponseStreamEvent>(payload, ChatJsonSerializerOptions);
                }
                catch (JsonException)
                {
                    throw new AiChatProviderException("provider_error", "invalid_stream_event", response.StatusCode, GetChatRequestId(response), rateLimit: rateLimit, rateLimitObservedAt: rateLimitObservedAt);
                }
                if (streamEvent == null)
                    continue;
                // Refusal deltas are streamed as ordinary text; whether the reply was a refusal is
                // only known from the completed response.
                if ((streamEvent.Type == "response.output_text.delta" || streamEvent.Type == "response.refusal.delta") &&
                    !string.IsNullOrEmpty(streamEvent.Delta))
                {
                    yield return new AiChatStreamUpdate { TextDelta = streamEvent.Delta };
                }
                else if (streamEvent.Type == "response.completed")
                {
                    if (streamEvent.Response == null)
                        throw new AiChatProviderException("response_incomplete", "missing_completed_response", response.StatusCode, GetChatRequestId(response), rateLimit: rateLimit, rateLimitObservedAt: rateLimitObservedAt);
                    // Passing rateLimitObservedAt keeps the final response's timestamp equal to
                    // the one in the first update.
                    yield return new AiChatStreamUpdate { CompletedResponse = ParseChatResponse(streamEvent.Response, response, rateLimitObservedAt) };
                    completed = true;
                }
                else if (streamEvent.Type == "error")
                {
                    // Stream error events carry only a code, so mapping depends on that code and
                    // the original HTTP status, which is usually success here.
                    throw new AiChatProviderException(
                        MapChatProviderErrorCode(response.StatusCode, streamEvent.Code),
                        SanitizeDiagnostic(streamEvent.Code),
                        response.StatusCode,
                        GetChatRequestId(response),
                        rateLimit: rateLimit,
                        rateLimitObservedAt: rateLimitObservedAt);
                }
                else if (streamEvent.Type == "response.failed" || streamEvent.Type == "response.incomplete")
                {
                    var responseValue = streamEvent.Response;
                    // Reason precedence is the incomplete reason, then the error code, then the
                    // status: an incomplete event with reason max_output_tokens becomes
                    // response_incomplete, while any other reason is mapped to an application
                    // code.
                    var reason = responseValue?.IncompleteDetails?.Reason ?? responseValue?.Error?.Code ?? responseValue?.Status;
                    // Usage is attached so callers can still account for tokens spent on a failed
                    // or cut-off response.
                    throw new AiChatProviderException(
                        streamEvent.Type == "response.incomplete" && IsRecoverableIncompleteReason(reason)
                            ? "response_incomplete"
                            : MapChatProviderErrorCode(response.StatusCode, reason),
                        SanitizeDiagnostic(reason),
                        response.StatusCode,
                        GetChatRequestId(response),
                        OpenAiChatMetadata.GetUsage(responseValue?.Usage),
                        rateLimit,
                        rateLimitObservedAt);
                }

                // Stops reading right after the completed update; any later lines are discarded
                // when the stream is disposed.
                if (completed)
                    break;
            }
        }

        /// <summary>
        /// The output limit is fixed at 4096 tokens and store is false for every request; stream is
        /// added only for the streaming path.
        /// </summary>
        internal static Dictionary<string, object> CreateChatRequestBody(AiChatRequest request, string model, bool stream)
        {
            var body = new Dictionary<string, object>
            {
                ["model"] = model,
                ["max_output_tokens"] = 4096,
                ["store"] = false
            };
            if (stream)
                body["stream"] = true;
            if (request.Tools.Count > 0)
            {
                // Tools are sent only when at least one exists, each in strict mode, with the
                // model free to choose whether to call one.
                body["tools"] = request.Tools.Select(tool => new
                {
                    type = "function",
                    name = tool.Name,
                    description = tool.Description,
                    parameters = tool.Parameters,
                    strict = true
                }).ToArray();
                body["tool_choice"] = "auto";
            }
            if (!string.IsNullOrWhiteSpace(request.Instructions))
                body["instructions"] = request.Instructions;
            if (!string.IsNullOrWhiteSpace(request.RepairInstructions))
            {
                // With instructions "A" and repair instructions "B" the result is "A\n\nB"; with
                // only "B" it is just "B".
                body["instructions"] = string.IsNullOrWhiteSpace(request.Instructions)
                    ? request.RepairInstructions
                    : request.Instructions + "\n\n" + request.RepairInstructions;
            }
            // Conversation items come first and explicit tool outputs are always appended after
            // all of them.
            body["input"] = request.Items.Select(ToRequestItem).Concat(
                request.ToolOutputs.Select(output => new
                {
                    type = "function_call_output",
                    call_id = output.CallId,
                    output = output.Output
                })).ToArray();
            return body;
        }

        /// <summary>
        /// Converts one stored conversation item to its request shape; an unknown type throws
        /// InvalidOperationException before any HTTP call is made.
        /// </summary>
        private static object ToRequestItem(AiChatConversationItem item)
        {
            switch (item.Type)
            {
                case "message":
                    return new
                    {
                        type = "message",
                        role = MapRoleToOpenAiResponse(item.Role),
                        content = new[] { new
                        {
                            // Earlier assistant replies are sent back as output text and every
                            // other role as input text.
                            type = item.Role == "assistant" ? "output_text" : "input_text",
                            text = item.Text ?? string.Empty
                        } }
                    };
                case "function_call":
                    return new
                    {
                        type = "function_call",
                        call_id = item.CallId,
                        name = item.Name,
                        arguments = item.Arguments ?? "{}"
                    };
                case "function_call_output":
                    return new
                    {
                        type = "function_call_output",
                        call_id = item.CallId,
                        output = item.Output ?? string.Empty
                    };
                case "reasoning":
                    // Reasoning items are replayed verbatim from the raw JSON captured in
                    // ParseChatResponse.
                    return ParseRawItem(item.RawJson);
                default:
                    throw new InvalidOperationException("Unsupported application-owned conversation item type.");
            }
        }

        /// <summary>
        /// Accepts only the four known roles and passes them through unchanged; anything else,
        /// including null, throws.
        /// </summary>
        private static string MapRoleToOpenAiResponse(string role)
        {
            switch (role)
            {
                case "system": return "system";
                case "developer": return "developer";
                case "assistant": return "assistant";
                case "user": return "user";
                default: throw new InvalidOperationException("Unsupported application-owned conversation message role.");
            }
        }

        /// <summary>
        /// Blank input throws InvalidOperationException, and malformed JSON throws JsonException
        /// from Parse.
        /// </summary>
        private static JsonElement ParseRawItem(string rawJson)
        {
            if (string.IsNullOrWhiteSpace(rawJson))
                throw new InvalidOperationException("Invalid reasoning continuation item.");
            using var document = JsonDocument.Parse(rawJson);
            // Clone copies the root out of the document, which is disposed when this method
            // returns.
            return document.RootElement.Clone();
        }

        /// <summary>
        /// Wraps ParseChatOutput and adds usage, rate limit and observed time; a caller-supplied
        /// time is kept only when rate-limit headers are present.
        /// </summary>
        internal static AiChatResponse ParseChatResponse(
            OpenAiResponse result,
            HttpResponseMessage response,
            DateTimeOffset? observedAt = null)
        {
            var usage = OpenAiChatMetadata.GetUsage(result.Usage);
            var rateLimit = OpenAiChatMetadata.GetRateLimit(response.Headers);
            observedAt = rateLimit == null ? default(DateTimeOffset?) : observedAt ?? DateTimeOffset.UtcNow;
            try
            {
                var parsed = ParseChatOutput(result, response);
                // Continuation items are reasoning output items carrying encrypted_content,
                // serialized back to JSON so ToRequestItem can send them in a later turn.
                return new AiChatResponse
                {
                    ResponseId = parsed.ResponseId,
                    Text = parsed.Text,
                    ToolCalls = parsed.ToolCalls,
                    OutputItems = parsed.OutputItems,
                    ContinuationItems = parsed.OutputItems.OfType<OpenAiResponseOutputItem>()
                        .Where(item => item.Type == "reasoning" &&
                            (item.AdditionalProperties?.ContainsKey("encrypted_content") ?? false))
                        .Select(item => new AiChatConversationItem
                    {
                        Id = item.Id ?? string.Empty,
                        Type = "reasoning",
                        ResponseId = parsed.ResponseId,
                        RawJson = JsonSerializer.Serialize(item)
                            }).ToList(),
                    IsRefusal = parsed.IsRefusal,
                    Usage = usage,
                    RateLimit = rateLimit,
                    RateLimitObservedAt = observedAt
                };
            }
            catch (AiChatProviderException ex)
            {
                // Rebuilt so a status failure from ParseChatOutput also carries usage and
                // rate-limit data, which it lacked when first thrown.
                throw new AiChatProviderException(
                    ex.ErrorCode,
                    ex.Reason,
                    ex.StatusCode,
                    ex.ProviderRequestId,
                    usage,
                    rateLimit,
                    observedAt);
            }
            catch (JsonException)
            {
                // JsonException here comes from parsing a tool call's argument string, so
                // malformed arguments are reported as invalid AI output.
                throw new AiChatProviderException(
                    "invalid_ai_output",
                    "invalid_tool_arguments",
                    response.StatusCode,
                    GetChatRequestId(response),
                    usage,
                    rateLimit,
                    observedAt);
            }
        }

        /// <summary>
        /// Any status other than completed throws; only an incomplete status whose incomplete
        /// reason is recoverable yields response_incomplete, and the error code or status alone
        /// never does.
        /// </summary>
        private static AiChatResponse ParseChatOutput(OpenAiResponse result, HttpResponseMessage response)
        {
            if (result.Status != "completed")
            {
                var reason = result.IncompleteDetails?.Reason ?? result.Error?.Code ?? result.Status;
                throw new AiChatProviderException(result.Status == "incomplete" && IsRecoverableIncompleteReason(result.IncompleteDetails?.Reason) ? "response_incomplete" : MapChatProviderErrorCode(response.StatusCode, reason), SanitizeDiagnostic(reason), response.StatusCode, GetChatRequestId(response));
            }
            var textParts = new List<string>();
            var toolCalls = new List<AiChatToolCall>();
            // Keeps every output item, including ones skipped below, so callers receive the full
            // provider output.
            var outputItems = result.Output.Cast<object>().ToList();
            var isRefusal = false;
            foreach (var item in result.Output)
            {
                // Function calls without a call id or name are not reported as tool calls and, not
                // being messages, add no text either.
                if (item.Type == "function_call" &&
                    !string.IsNullOrWhiteSpace(item.CallId) &&
                    !string.IsNullOrWhiteSpace(item.Name))
                {
                    // Argument text must be valid JSON; a parse failure propagates as
                    // JsonException to ParseChatResponse.
                    using var arguments = JsonDocument.Parse(item.Arguments ?? "{}");
                    toolCalls.Add(new AiChatToolCall
                    {
                        CallId = item.CallId,
                        Name = item.Name,
                        Arguments = arguments.RootElement.Clone()
                    });
                    continue;
                }
                if (item.Type != "message" || item.Content == null)
                    continue;
                foreach (var content in item.Content)
                {
                    if (content.Type == "refusal")
                    {
                        isRefusal = true;
                        textParts.Add(content.Refusal ?? string.Empty);
                    }
                    else if (content.Type == "output_text")
                        textParts.Add(content.Text ?? string.Empty);
                }
            }
            // Parts are joined in output order: output text "Hi" followed by refusal "No" gives
            // "Hi\nNo" with IsRefusal true.
            var text = string.Join("\n", textParts);
            return new AiChatResponse
            {
                ResponseId = result.Id ?? string.Empty,
                Text = text,
                ToolCalls = toolCalls,
                OutputItems = outputItems,
                IsRefusal = isRefusal
            };
        }

        /// <summary>
        /// Only these reasons are treated as a cut-off response rather than a provider failure.
        /// </summary>
        private static bool IsRecoverableIncompleteReason(string reason) => reason == "max_output_tokens" || reason == "missing_completed_event";

        /// <summary>
        /// Success statuses return at once; otherwise the error body is read and always turned into
        /// an exception.
        /// </summary>
        private static async Task EnsureChatSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            if (response.IsSuccessStatusCode)
                return;
            var error = await ReadErrorAsync(response, cancellationToken);
            throw CreateChatProviderException(response, error);
        }

        /// <summary>
        /// The provider code falls back to the error type, and a parameter is appended after a
        /// colon: code "invalid_value" with param "input" gives "invalid_value:input", and a param
        /// without a code gives "provider_error:input".
        /// </summary>
        private static AiChatProviderException CreateChatProviderException(HttpResponseMessage response, ErrorResponse error)
        {
            var rateLimit = OpenAiChatMetadata.GetRateLimit(response.Headers);
            var providerCode = SanitizeDiagnostic(error?.Code ?? error?.Type);
            var parameter = SanitizeDiagnostic(error?.Param);
            var errorCode = MapChatProviderErrorCode(response.StatusCode, providerCode);
            var diagnostic = parameter == null ? providerCode : (providerCode ?? "provider_error") + ":" + parameter;
            return new AiChatProviderException(errorCode, diagnostic, response.StatusCode, GetChatRequestId(response), rateLimit: rateLimit, rateLimitObservedAt: rateLimit == null ? default(DateTimeOffset?) : DateTimeOffset.UtcNow);
        }

        /// <summary>
        /// The provider code wins over the status: a 429 carrying context_length_exceeded maps to
        /// context_limit_exceeded, and a 429 with any other code maps to rate_limited.
        /// </summary>
        internal static string MapChatProviderErrorCode(HttpStatusCode statusCode, string providerCode)
        {
            if (providerCode == ContextLengthExceededCode)
                return "context_limit_exceeded";
            if (providerCode == "rate_limit_exceeded")
                return "rate_limited";
            if (statusCode == HttpStatusCode.TooManyRequests)
                return "rate_limited";
            return "provider_error";
        }

        /// <summary>
        /// A body that is not valid JSON yields null, leaving mapping to the HTTP status alone.
        /// </summary>
        private static async Task<ErrorResponse> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            try
            {
                var envelope = await response.Content.ReadFromJsonAsync<OpenAiApiErrorEnvelope>(cancellationToken);
                return envelope?.Error;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the header is absent or its first value fails sanitization.
        /// </summary>
        private static string GetChatRequestId(HttpResponseMessage response)
        {
            if (!response.Headers.TryGetValues("x-request-id", out var values))
                return null;
            return SanitizeDiagnostic(values.FirstOrDefault());
        }

        /// <summary>
        /// Accepts only 1 to 128 ASCII letters, digits, underscores, hyphens and dots;
        /// "rate_limit_exceeded" passes, while "bad value" (a space) or an empty string returns
        /// null.
        /// </summary>
        internal static string SanitizeDiagnostic(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length > 128 ||
                !value.All(character =>
                    (character >= 'a' && character <= 'z') ||
                    (character >= 'A' && character <= 'Z') ||
                    (character >= '0' && character <= '9') ||
                    character == '_' || character == '-' || character == '.'))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Returns null at end of stream, which StreamChatAsync treats as a missing completed
        /// event.
        /// </summary>
        private static async Task<string> ReadLineAsync(StreamReader reader, CancellationToken cancellationToken)
        {
            return await reader.ReadLineAsync(cancellationToken);
        }

        public OpenAiService(
            DorvatixOptions options,
            AiAssistantHttpClientFactory httpClientFactory,
            ILocalizationService localizationService)
            : base(options, httpClientFactory)
        {
            this.localizationService = localizationService;
            // Only checks that both values are present; whether the base URL is a valid absolute
            // URI is checked later in GetHttpClient.
            IsConfigured = !string.IsNullOrEmpty(options.OpenAi.ApiBaseUrl) && !string.IsNullOrEmpty(options.OpenAi.ApiKey);
        }

        /// <summary>
        /// Relative to the client's base address and prefixed with the configured API version.
        /// </summary>
        protected override string Completions()
        {
            return Options.OpenAi.ApiVersion + "/completions";
        }

        protected override string ChatCompletions()
        {
            return Options.OpenAi.ApiVersion + "/chat/completions";
        }

        public override bool IsConfigured { get; }

        /// <summary>
        /// Builds a new client per call, which the caller must dispose; a base URL that is not
        /// absolute throws a localized AiAssistantException before any request is sent.
        /// </summary>
        protected override HttpClient GetHttpClient()
        {
            if (!Uri.TryCreate(Options.OpenAi.ApiBaseUrl, UriKind.Absolute, out var baseUri))
                throw new AiAssistantException(localizationService.Translate(() => LocalizationResources.AiService.InvalidApiBaseUrl));

            // The factory hands out the redirect-following client, and the base address and
            // bearer key are then set on the returned client.
            var client = HttpClientFactory.Create(allowAutoRedirect: true);
            client.BaseAddress = baseUri;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Options.OpenAi.ApiKey);

            return client;
        }
    }
}
