// Stand-in for the maker's AI service (text suggestions and the model profile), called by the
// add-on's DorvatixAiServiceConnector at Dorvatix:AiAssistantOptions:ApiBaseUrl. A request without
// an x-api-key is refused with 401, as the service does for a missing subscription. The suggestion
// is StandInText's answer to the request's instructions (text) and content.


public static class AiServiceEndpoints
{
    /// <summary>The maker's AI service and OpenAI (OpenAiEndpoints.cs).</summary>
    public static void MapAiServices(this WebApplication app)
    {
        app.MapAiService();
        app.MapOpenAi();
    }

    public static void MapAiService(this WebApplication app)
    {
        app.MapPost("/api/1/TextSuggestion/Suggest", (HttpRequest request, SuggestTextRequest body) =>
        {
            if (!HasApiKey(request))
            {
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            }

            return Results.Json(new SuggestTextResponse
            {
                Text = StandInText.Answer(body.Text, body.Content),
                RequestId = Guid.NewGuid().ToString()
            });
        });

        app.MapPost("/api/1/TextSuggestion/SuggestAsStream", async (HttpContext context, SuggestTextRequest body) =>
        {
            if (!HasApiKey(context.Request))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            // The add-on pipes these bytes to the editor as they come: plain text, chunk by chunk.
            context.Response.ContentType = "text/event-stream";
            foreach (var chunk in StandInText.Chunks(StandInText.Answer(body.Text, body.Content)))
            {
                await context.Response.WriteAsync(chunk, context.RequestAborted);
                await context.Response.Body.FlushAsync(context.RequestAborted);
            }
        });

        app.MapGet("/api/1/ModelProfile", (HttpRequest request, IConfiguration configuration) =>
        {
            if (!HasApiKey(request))
            {
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            }

            // The profile of the stand-in "model"; settable under AiService:ModelProfile.
            var profile = configuration.GetSection("AiService:ModelProfile");
            return Results.Json(new
            {
                provider = profile["Provider"] ?? "dorvatix-service",
                model = profile["Model"] ?? "stand-in-text",
                configurationId = profile["ConfigurationId"] ?? "stand-in-1",
                maxOutputTokens = int.TryParse(profile["MaxOutputTokens"], out var max) ? max : 4096
            });
        });
    }

    private static bool HasApiKey(HttpRequest request) =>
        !string.IsNullOrWhiteSpace(request.Headers["x-api-key"].ToString());

    /// <summary>The add-on's AiServiceRequestModel on the wire (camelCase, enums as numbers).</summary>
    public sealed class SuggestTextRequest
    {
        public string? Text { get; set; }
        public string? Content { get; set; }
    }

    public sealed class SuggestTextResponse
    {
        public string Text { get; set; } = string.Empty;
        public string? RequestId { get; set; }
    }
}
