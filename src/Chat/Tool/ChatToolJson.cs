/*
 * Holds shared serializer settings for tool output: web defaults with lowercase snake_case names.
 * The relaxed variant leaves non-ASCII and HTML-sensitive characters unescaped. Error wraps a
 * message as a single "error" property.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal static class ChatToolJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = SnakeCaseJsonNamingPolicy.Instance
    };

    public static readonly JsonSerializerOptions RelaxedOptions = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        PropertyNamingPolicy = SnakeCaseJsonNamingPolicy.Instance
    };

    public static string Error(string error)
    {
        return JsonSerializer.Serialize(new { error }, Options);
    }
}
