/*
 * Tests the OpenAI and Azure OpenAI connectors as resolved from an EditorSite container. The named
 * HTTP client's primary handler is replaced by a RecordingHandler that logs each request with its
 * body and returns a scripted response. Each test configures options, calls one connector method,
 * and checks both the parsed result and the outgoing URL, headers and JSON body. Membership in the
 * EditorSite collection keeps these tests from running in parallel with others in that collection.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Editor;

/// <summary>The OpenAI and Azure OpenAI connectors as AddAiAssistant registers them, against a recording handler.</summary>
[Collection(nameof(EditorSite))]
public class ConnectorTests
{
    /// <summary>
    /// Reads each request body into a string as it passes, so tests can parse the JSON after the
    /// call. The body is empty when the request has no content.
    /// </summary>
    private sealed class RecordingHandler(Func<HttpRequestMessage, string, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public List<(HttpRequestMessage Request, string Body)> Calls { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var body = request.Content is null ? string.Empty : await request.Content.ReadAsStringAsync(cancellationToken);
            Calls.Add((request, body));
            return answer(request, body);
        }
    }

    /// <summary>
    /// Starts a site with the given options callback and points the client named by
    /// AiAssistantHttpClientName at the handler. Single requires exactly one registered connector
    /// of type T.
    /// </summary>
    private static T Connector<T>(RecordingHandler handler, Action<DorvatixOptions> configure) where T : IAiServiceConnector
    {
        var services = EditorSite.Start(configure, s =>
            s.AddHttpClient(AiAssistantHttpClientFactory.AiAssistantHttpClientName).ConfigurePrimaryHttpMessageHandler(() => handler));
        return services.GetServices<IAiServiceConnector>().OfType<T>().Single();
    }

    /// <summary>
    /// Content is listed before Instructions although its Order is higher; the first test expects
    /// Instructions as the first message.
    /// </summary>
    private static PromptContext Context(string instructions, string content) => new()
    {
        AiServiceType = AiServiceType.TextGeneration,
        PromptSections =
        [
            new PromptSection { SectionName = "Content", SectionContent = content, Order = 20 },
            new PromptSection { SectionName = "Instructions", SectionContent = instructions, Order = 10 }
        ]
    };

    private static HttpResponseMessage Json(HttpStatusCode status, string json) =>
        new(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

    [Fact]
    public async Task OpenAi_connector_sends_instructions_and_content_as_chat_messages_and_reads_the_reply_or_the_error()
    {
        // Succeeds only when the bearer token equals "key"; any other key gets a 401 with an
        // OpenAI-style error body.
        var handler = new RecordingHandler((request, body) => request.Headers.Authorization?.Parameter == "key"
            ? Json(HttpStatusCode.OK, """{"id":"c1","choices":[{"index":0,"message":{"role":"assistant","content":"A title"}}]}""")
            : Json(HttpStatusCode.Unauthorized, """{"error":{"message":"Bad key","code":"invalid_api_key"}}"""));
        var connector = Connector<DorvatixOpenAiServiceConnector>(handler, o =>
        {
            o.OpenAi.ApiBaseUrl = "http://127.0.0.1:5090/";
            o.OpenAi.ApiKey = "key";
            o.OpenAi.TextGenerationModel.Name = "text-model";
        });

        var response = await connector.SuggestTextAsync(Context("Write a title.", "Observability tools."));

        Assert.True(response.IsSuccess);
        Assert.Equal("A title", response.Text);
        var (request, body) = handler.Calls.Single();
        // The chat completions path is appended to the configured base URL.
        Assert.Equal("http://127.0.0.1:5090/v1/chat/completions", request.RequestUri!.ToString());
        var sent = JsonNode.Parse(body)!;
        Assert.Equal("text-model", (string)sent["model"]!);
        Assert.Equal("system", (string)sent["messages"]![0]!["role"]!);
        // Each section is sent as "[Name]", a newline, its text and a blank line. Line endings are
        // normalised so the comparison holds on any platform.
        Assert.Equal("[Instructions]\nWrite a title.\n\n", ((string)sent["messages"]![0]!["content"]!).ReplaceLineEndings("\n"));
        Assert.Equal("[Content]\nObservability tools.\n\n", ((string)sent["messages"]![1]!["content"]!).ReplaceLineEndings("\n"));

        // A second connector with a different key meets the 401. The connector returns a failed
        // response carrying the API's message and status rather than throwing.
        var refused = await Connector<DorvatixOpenAiServiceConnector>(handler, o =>
        {
            o.OpenAi.ApiBaseUrl = "http://127.0.0.1:5090/";
            o.OpenAi.ApiKey = "other";
        }).SuggestTextAsync(Context("Write a title.", "Observability tools."));

        Assert.False(refused.IsSuccess);
        Assert.Equal("Bad key", refused.ErrorMessage);
        Assert.Equal(HttpStatusCode.Unauthorized, refused.HttpStatusCode);
    }

    [Fact]
    public async Task Azure_connector_streams_the_deltas_from_the_configured_base_url_until_done()
    {
        // Server-sent events separated by blank lines. Everything after [DONE] must be ignored, so
        // "ignored" never reaches the body.
        var stream = string.Join("\n\n",
            """data: {"choices":[{"index":0,"delta":{"content":"Hello "}}]}""",
            """data: {"choices":[{"index":0,"delta":{"content":"world"}}]}""",
            "data: [DONE]",
            """data: {"choices":[{"index":0,"delta":{"content":"ignored"}}]}""");
        var handler = new RecordingHandler((_, _) => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(stream) });
        var connector = Connector<DorvatixAzureOpenAiServiceConnector>(handler, o =>
        {
            o.AzureOpenAi.ApiBaseUrl = "http://127.0.0.1:5090/";
            o.AzureOpenAi.AzureResourceName = "resource";
            o.AzureOpenAi.AzureDeploymentId = "my deployment";
            o.AzureOpenAi.ApiVersion = "2024-10-21";
            o.AzureOpenAi.ApiKey = "azure-key";
        });
        var httpContext = new DefaultHttpContext();
        httpContext.Response.Body = new MemoryStream();

        var completed = await connector.SuggestTextAsStreamAsync(httpContext.Response, Context("Greet.", "Someone."));

        Assert.True(completed);
        // Only the delta texts are written, concatenated in order: "Hello " then "world".
        Assert.Equal("Hello world", Encoding.UTF8.GetString(((MemoryStream)httpContext.Response.Body).ToArray()));
        var (request, body) = handler.Calls.Single();
        // The space in the deployment id is encoded as '+'. With a base URL set, the resource name
        // does not appear in the address.
        Assert.Equal("http://127.0.0.1:5090/openai/deployments/my+deployment/chat/completions?api-version=2024-10-21", request.RequestUri!.ToString());
        // Azure requests authenticate with an api-key header, not a bearer token.
        Assert.Equal("azure-key", request.Headers.GetValues("api-key").Single());
        // The streaming call asks the API to stream by setting "stream" to true.
        Assert.True((bool)JsonNode.Parse(body)!["stream"]!);
    }

    [Fact]
    public async Task OpenAi_connector_chats_over_the_responses_endpoint_and_reads_text_usage_and_reasoning_items()
    {
        // The scripted reply holds a reasoning item followed by a message item, plus token usage
        // including cached and reasoning counts.
        var handler = new RecordingHandler((_, _) => Json(HttpStatusCode.OK, """
            {"id":"resp_1","status":"completed","output":[
              {"type":"reasoning","id":"rs_1","summary":[],"encrypted_content":"opaque"},
              {"type":"message","id":"msg_1","role":"assistant","content":[{"type":"output_text","text":"Hello"}]}],
             "usage":{"input_tokens":12,"output_tokens":3,"total_tokens":15,"input_tokens_details":{"cached_tokens":4},"output_tokens_details":{"reasoning_tokens":1}}}
            """));
        var connector = Connector<DorvatixOpenAiServiceConnector>(handler, o =>
        {
            o.OpenAi.ApiBaseUrl = "http://127.0.0.1:5090/";
            o.OpenAi.ApiKey = "key";
            o.OpenAi.TextGenerationModel.Name = "chat-model";
        });

        var response = await connector.CompleteChatAsync(new AiChatRequest
        {
            Instructions = "Be brief.",
            Items = [new AiChatConversationItem { Id = "u1", Type = "message", Role = "user", Text = "Hi" }]
        });

        // The reply text comes from the output_text part of the message item.
        Assert.Equal(("resp_1", "Hello"), (response.ResponseId, response.Text));
        Assert.Equal((12L, 3L, 15L, 4L, 1L), (response.Usage!.InputTokens, response.Usage.OutputTokens, response.Usage.TotalTokens,
            response.Usage.CachedInputTokens!.Value, response.Usage.ReasoningOutputTokens!.Value));
        // The reasoning item is the single continuation item, kept as raw JSON with its
        // encrypted_content unchanged.
        var reasoning = JsonNode.Parse(Assert.Single(response.ContinuationItems).RawJson!)!;
        Assert.Equal(("reasoning", "opaque"), ((string)reasoning["type"]!, (string)reasoning["encrypted_content"]!));
        var (request, body) = handler.Calls.Single();
        // Chat requests go to the responses endpoint, not chat completions.
        Assert.Equal("http://127.0.0.1:5090/v1/responses", request.RequestUri!.ToString());
        Assert.Equal("chat-model", (string)JsonNode.Parse(body)!["model"]!);
    }
}
