// Stand-in for OpenAI (and Azure OpenAI deployments), called by the add-on's OpenAiService and
// AzureOpenAiService at Dorvatix:OpenAi:ApiBaseUrl / Dorvatix:AzureOpenAi:ApiBaseUrl: the responses
// endpoint (plain or server-sent events), chat completions and completions (plain or "data:" chunks
// ending in [DONE]). A request without a key (Authorization: Bearer, or api-key for Azure) is
// refused with OpenAI's error body. The reply text is StandInText's answer to the instructions
// (system/developer messages) and the content (user messages) received.
using System.Text.Json;
using System.Text.Json.Nodes;


public static class OpenAiEndpoints
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static void MapOpenAi(this WebApplication app)
    {
        app.MapPost("/{version}/responses", (HttpContext context, JsonObject body) => Authorized(context, () => Responses(context, body)));
        app.MapPost("/{version}/chat/completions", (HttpContext context, JsonObject body) => Authorized(context, () => ChatCompletions(context, body)));
        app.MapPost("/{version}/completions", (HttpContext context, JsonObject body) => Authorized(context, () => Completions(context, body)));
        // The deployment name in the path is ignored and no api-version query is required here,
        // whereas Azure OpenAI routes by deployment and refuses a request that lacks api-version.
        app.MapPost("/openai/deployments/{deployment}/chat/completions", (HttpContext context, JsonObject body) => Authorized(context, () => ChatCompletions(context, body)));
        app.MapPost("/openai/deployments/{deployment}/completions", (HttpContext context, JsonObject body) => Authorized(context, () => Completions(context, body)));
    }

    private static async Task Authorized(HttpContext context, Func<Task> handler)
    {
        var bearer = context.Request.Headers.Authorization.ToString();
        // Any non-empty bearer token or api-key header passes in this stub; OpenAI and Azure
        // OpenAI also refuse, with 401, a key they don't recognize.
        var hasKey = bearer.StartsWith("Bearer ", StringComparison.Ordinal) && bearer.Length > "Bearer ".Length
                     || !string.IsNullOrWhiteSpace(context.Request.Headers["api-key"].ToString());
        if (!hasKey)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsJsonAsync(new
            {
                error = new { message = "No API key provided.", type = "invalid_request_error", param = (string?)null, code = "invalid_api_key" }
            });
            return;
        }

        context.Response.Headers["x-request-id"] = "req_" + Guid.NewGuid().ToString("N");
        await handler();
    }

    private static async Task Responses(HttpContext context, JsonObject body)
    {
        var instructions = new List<string> { body["instructions"]?.GetValue<string>() ?? string.Empty };
        var content = new List<string>();
        foreach (var item in body["input"] as JsonArray ?? [])
        {
            if (item?["type"]?.GetValue<string>() != "message")
            {
                continue;
            }
            var text = string.Join("\n", (item["content"] as JsonArray ?? [])
                .Select(part => part?["text"]?.GetValue<string>())
                .Where(part => part != null));
            // The answer works on the latest user message.
            if (item["role"]?.GetValue<string>() == "user")
            {
                content = [text];
            }
            else if (item["role"]?.GetValue<string>() is "system" or "developer")
            {
                instructions.Add(text);
            }
        }

        var answer = StandInText.Answer(string.Join("\n", instructions), string.Join("\n", content));
        var response = new
        {
            id = "resp_" + Guid.NewGuid().ToString("N"),
            @object = "response",
            status = "completed",
            model = body["model"]?.GetValue<string>(),
            output = new object[]
            {
                new
                {
                    type = "message",
                    id = "msg_" + Guid.NewGuid().ToString("N"),
                    role = "assistant",
                    status = "completed",
                    content = new object[] { new { type = "output_text", text = answer } }
                }
            },
            usage = Usage(string.Join("\n", instructions.Concat(content)), answer, snakeCaseInput: true)
        };

        if (body["stream"]?.GetValue<bool>() != true)
        {
            await context.Response.WriteAsJsonAsync(response, Json);
            return;
        }

        // This stream has only text deltas and one response.completed event; OpenAI's Responses
        // stream also sends other events, such as response.created, before the deltas.
        context.Response.ContentType = "text/event-stream";
        foreach (var chunk in StandInText.Chunks(answer))
        {
            await WriteEvent(context, "response.output_text.delta", new { type = "response.output_text.delta", delta = chunk });
        }
        await WriteEvent(context, "response.completed", new { type = "response.completed", response });
    }

    private static async Task ChatCompletions(HttpContext context, JsonObject body)
    {
        var instructions = new List<string>();
        var content = new List<string>();
        foreach (var message in body["messages"] as JsonArray ?? [])
        {
            var text = message?["content"] switch
            {
                JsonValue value => value.GetValue<string>(),
                JsonArray parts => string.Join("\n", parts.Select(part => part?["text"]?.GetValue<string>()).Where(part => part != null)),
                _ => string.Empty
            };
            (message?["role"]?.GetValue<string>() == "user" ? content : instructions).Add(text);
        }

        var answer = StandInText.Answer(string.Join("\n", instructions), string.Join("\n", content));
        var id = "chatcmpl-" + Guid.NewGuid().ToString("N");
        var model = body["model"]?.GetValue<string>();

        if (body["stream"]?.GetValue<bool>() != true)
        {
            await context.Response.WriteAsJsonAsync(new
            {
                id,
                @object = "chat.completion",
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                model,
                choices = new[] { new { index = 0, message = new { role = "assistant", content = answer }, finish_reason = "stop" } },
                usage = Usage(string.Join("\n", instructions.Concat(content)), answer, snakeCaseInput: false)
            }, Json);
            return;
        }

        context.Response.ContentType = "text/event-stream";
        // No opening chunk carrying the assistant role is sent here, unlike OpenAI's chat stream,
        // whose first delta holds role "assistant".
        foreach (var chunk in StandInText.Chunks(answer))
        {
            await WriteData(context, new { id, @object = "chat.completion.chunk", model, choices = new[] { new { index = 0, delta = new { content = chunk }, finish_reason = (string?)null } } });
        }
        await WriteData(context, new { id, @object = "chat.completion.chunk", model, choices = new[] { new { index = 0, delta = new { content = (string?)null }, finish_reason = (string?)"stop" } } });
        await context.Response.WriteAsync("data: [DONE]\n\n");
    }

    private static async Task Completions(HttpContext context, JsonObject body)
    {
        var prompt = body["prompt"] switch
        {
            JsonValue value => value.GetValue<string>(),
            JsonArray prompts => string.Join("\n", prompts.Select(item => item?.GetValue<string>())),
            _ => string.Empty
        };
        var answer = StandInText.Answer(prompt, null);
        var id = "cmpl-" + Guid.NewGuid().ToString("N");

        if (body["stream"]?.GetValue<bool>() != true)
        {
            await context.Response.WriteAsJsonAsync(new
            {
                id,
                @object = "text_completion",
                model = body["model"]?.GetValue<string>(),
                choices = new[] { new { index = 0, text = answer, finish_reason = "stop" } },
                usage = Usage(prompt, answer, snakeCaseInput: false)
            }, Json);
            return;
        }

        context.Response.ContentType = "text/event-stream";
        foreach (var chunk in StandInText.Chunks(answer))
        {
            await WriteData(context, new { id, @object = "text_completion", choices = new[] { new { index = 0, text = chunk, finish_reason = (string?)null } } });
        }
        await context.Response.WriteAsync("data: [DONE]\n\n");
    }

    /// <summary>Token counts as the two APIs name them (words stand in for tokens).</summary>
    private static Dictionary<string, int> Usage(string input, string output, bool snakeCaseInput)
    {
        int inputTokens = StandInText.CountTokens(input), outputTokens = StandInText.CountTokens(output);
        return snakeCaseInput
            ? new() { ["input_tokens"] = inputTokens, ["output_tokens"] = outputTokens, ["total_tokens"] = inputTokens + outputTokens }
            : new() { ["prompt_tokens"] = inputTokens, ["completion_tokens"] = outputTokens, ["total_tokens"] = inputTokens + outputTokens };
    }

    private static async Task WriteEvent(HttpContext context, string name, object data)
    {
        await context.Response.WriteAsync($"event: {name}\ndata: {JsonSerializer.Serialize(data, Json)}\n\n");
        await context.Response.Body.FlushAsync();
    }

    private static async Task WriteData(HttpContext context, object data)
    {
        await context.Response.WriteAsync($"data: {JsonSerializer.Serialize(data, Json)}\n\n");
        await context.Response.Body.FlushAsync();
    }
}
