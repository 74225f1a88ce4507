/*
 * Builds a JSON Schema object for tools that take no arguments. Each read creates a new
 * dictionary, so callers never share one instance.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal static class ChatToolParameters
{
    public static Dictionary<string, object?> Empty => new()
    {
        ["type"] = "object",
        ["properties"] = new Dictionary<string, object?>(),
        ["required"] = Array.Empty<string>(),
        ["additionalProperties"] = false
    };
}
