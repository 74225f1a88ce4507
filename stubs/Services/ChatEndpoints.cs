// Stand-in for the maker's AI chat service (api/1/Chat/Reply and api/1/Chat/Reply/Stream), called by
// the add-on's DorvatixAiServiceConnector at Dorvatix:AiAssistantOptions:ApiBaseUrl. A model can't be
// rebuilt, so the reply is made from the messages received: after tool results it reports them;
// when the request offers tools and the user's message or the instructions name a page, it calls
// the offered tool whose name shares a word with the message (else the page identity tool), with
// arguments built from that tool's schema; otherwise it answers with StandInText from the message.
// Requests without an x-api-key get 401, without an x-chat-user-id 400 chat_user_required.
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ChatEndpoints
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static void MapChat(this WebApplication app)
    {
        app.MapPost("/api/1/Chat/Reply", (HttpRequest request, ChatRequest body) =>
        {
            var refusal = Refuse(request);
            return refusal ?? Results.Json(Reply(body), JsonOptions);
        });

        app.MapPost("/api/1/Chat/Reply/Stream", async (HttpContext context, ChatRequest body) =>
        {
            var refusal = Refuse(context.Request);
            if (refusal is not null)
            {
                await refusal.ExecuteAsync(context);
                return;
            }

            var reply = Reply(body);
            context.Response.ContentType = "text/event-stream";
            foreach (var chunk in StandInText.Chunks(reply.Text))
            {
                await WriteEventAsync(context, "delta", new { type = "delta", text = chunk });
            }

            await WriteEventAsync(context, "completed", new { type = "completed", response = reply });
        });
    }

    private static IResult? Refuse(HttpRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Headers["x-api-key"].ToString()))
            return Results.StatusCode(StatusCodes.Status401Unauthorized);
        if (string.IsNullOrWhiteSpace(request.Headers["x-chat-user-id"].ToString()))
            return Results.Json(new { code = "chat_user_required" }, statusCode: StatusCodes.Status400BadRequest);
        return null;
    }

    private static async Task WriteEventAsync(HttpContext context, string name, object data)
    {
        await context.Response.WriteAsync($"event: {name}\ndata: {JsonSerializer.Serialize(data, JsonOptions)}\n\n", context.RequestAborted);
        await context.Response.Body.FlushAsync(context.RequestAborted);
    }

    internal static ChatResponse Reply(ChatRequest request)
    {
        var lastUser = request.Items.FindLastIndex(item => item.Type == "message" && item.Role == "user");
        var userText = lastUser >= 0 ? request.Items[lastUser].Text ?? string.Empty : string.Empty;
        var turn = request.Items.Skip(lastUser + 1).ToList();
        var outputs = turn.Where(item => item.Type == "function_call_output").ToList();
        var inputTokens = StandInText.CountTokens(request.Instructions) + request.Items.Sum(item => StandInText.CountTokens(item.Text ?? item.Output ?? item.Arguments));

        string text;
        if (outputs.Count > 0 || request.Tools.Count == 0 || !string.IsNullOrEmpty(request.RepairInstructions) || !NamesPage(userText, request.Instructions))
        {
            text = outputs.Count > 0
                ? "Tool results for \"" + userText.Trim() + "\":\n" + string.Join("\n", outputs.Select(output =>
                    "- " + (turn.FirstOrDefault(call => call.Type == "function_call" && call.CallId == output.CallId)?.Name ?? "tool") + ": " + Cut(output.Output ?? string.Empty, 400)))
                : StandInText.Answer(string.Empty, userText);
            return new ChatResponse { Text = text, Usage = Usage(inputTokens, text) };
        }

        var tool = PickTool(request.Tools, userText);
        var call = new ChatToolCall { CallId = "call_" + Guid.NewGuid().ToString("N"), Name = tool.Name, Arguments = ArgumentsFor(tool.Parameters) };
        return new ChatResponse { ToolCalls = [call], Usage = Usage(inputTokens, call.Arguments.GetRawText()) };
    }

    private static bool NamesPage(string userText, string? instructions) =>
        userText.Contains("page", StringComparison.OrdinalIgnoreCase)
        || (instructions ?? string.Empty).Contains("attached the CMS page", StringComparison.OrdinalIgnoreCase);

    /// <summary>The offered tool sharing the most name words with the message (the shortest name on a tie), else the page identity tool, else the first.</summary>
    private static ChatTool PickTool(List<ChatTool> tools, string userText)
    {
        var words = userText.ToLowerInvariant().Split(' ', '.', ',', '?', '!', '\n');
        var ignored = new[] { "get", "current", "page", "list" };
        var best = tools
            .Select(tool => (tool, score: tool.Name.Split('_').Where(part => !ignored.Contains(part)).Count(part => words.Any(word => word.StartsWith(part, StringComparison.Ordinal)))))
            .OrderByDescending(pair => pair.score)
            .ThenBy(pair => pair.tool.Name.Split('_').Length)
            .First();
        return best.score > 0 ? best.tool : tools.FirstOrDefault(tool => tool.Name == "get_current_page_identity") ?? best.tool;
    }

    /// <summary>Every required property: null where the schema allows it, else false, the first enum value, the minimum or an empty string.</summary>
    internal static JsonElement ArgumentsFor(JsonElement parameters)
    {
        var arguments = new JsonObject();
        if (parameters.ValueKind == JsonValueKind.Object
            && parameters.TryGetProperty("properties", out var properties) && properties.ValueKind == JsonValueKind.Object
            && parameters.TryGetProperty("required", out var required) && required.ValueKind == JsonValueKind.Array)
        {
            foreach (var name in required.EnumerateArray().Select(entry => entry.GetString()!))
            {
                if (!properties.TryGetProperty(name, out var schema))
                    continue;
                var types = schema.TryGetProperty("type", out var type)
                    ? type.ValueKind == JsonValueKind.Array ? type.EnumerateArray().Select(entry => entry.GetString()).ToList() : [type.GetString()]
                    : [];
                if (types.Contains("null"))
                    arguments[name] = null;
                else if (schema.TryGetProperty("enum", out var values) && values.GetArrayLength() > 0)
                    arguments[name] = JsonNode.Parse(values[0].GetRawText());
                else if (types.Contains("boolean"))
                    arguments[name] = false;
                else if (types.Contains("integer") || types.Contains("number"))
                    arguments[name] = schema.TryGetProperty("minimum", out var minimum) ? minimum.GetInt32() : 1;
                else if (types.Contains("array"))
                    arguments[name] = new JsonArray();
                else if (types.Contains("object"))
                    arguments[name] = JsonNode.Parse(ArgumentsFor(schema).GetRawText());
                else
                    arguments[name] = string.Empty;
            }
        }

        return JsonSerializer.SerializeToElement(arguments);
    }

    private static string Cut(string text, int length) => text.Length <= length ? text : text[..length] + "…";

    private static ChatUsage Usage(int inputTokens, string output)
    {
        var outputTokens = StandInText.CountTokens(output);
        return new ChatUsage { InputTokens = inputTokens, OutputTokens = outputTokens, TotalTokens = inputTokens + outputTokens };
    }

    /// <summary>The add-on's ChatApiModels.CompleteChatRequest on the wire.</summary>
    public sealed class ChatRequest
    {
        public string? Instructions { get; set; }
        public string? RepairInstructions { get; set; }
        public List<ChatItem> Items { get; set; } = [];
        public List<ChatTool> Tools { get; set; } = [];
    }

    public sealed class ChatItem
    {
        public string Type { get; set; } = string.Empty;
        public string? Role { get; set; }
        public string? Text { get; set; }
        public string? CallId { get; set; }
        public string? Name { get; set; }
        public string? Arguments { get; set; }
        public string? Output { get; set; }
    }

    public sealed class ChatTool
    {
        public string Name { get; set; } = string.Empty;
        public JsonElement Parameters { get; set; }
    }

    public sealed class ChatResponse
    {
        public string ResponseId { get; set; } = "resp_" + Guid.NewGuid().ToString("N");
        public bool IsRefusal { get; set; }
        public string Text { get; set; } = string.Empty;
        public List<ChatToolCall> ToolCalls { get; set; } = [];
        public List<object> ContinuationItems { get; set; } = [];
        public ChatUsage? Usage { get; set; }
    }

    public sealed class ChatToolCall
    {
        public string CallId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public JsonElement Arguments { get; set; }
    }

    public sealed class ChatUsage
    {
        public int InputTokens { get; set; }
        public int OutputTokens { get; set; }
        public int TotalTokens { get; set; }
    }
}
