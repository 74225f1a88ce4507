/*
 * Reads an optional language argument from tool-call JSON, falls back to a default and limits the
 * result to 35 characters.
 */
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal static class ChatLanguage
{
    public const int MaximumLength = 35;

    public static bool TryReadArgument(
        JsonElement arguments,
        string name,
        string defaultLanguage,
        out string language)
    {
        language = string.Empty;
        string? value = null;

        if (arguments.TryGetProperty(name, out JsonElement property))
        {
            if (property.ValueKind == JsonValueKind.String)
            {
                value = property.GetString();
            }
            else if (property.ValueKind != JsonValueKind.Null)
            {
                // A value that is neither a string nor null, such as a number, makes the argument
                // invalid, and language stays empty.
                return false;
            }
        }

        // A missing, null, empty or whitespace value takes the default. Either value is trimmed
        // before the length check, so " sv " becomes "sv".
        language = (string.IsNullOrWhiteSpace(value) ? defaultLanguage : value)?.Trim() ?? string.Empty;
        return language.Length <= MaximumLength;
    }
}
