/*
 * Provides two snake_case helpers. The JSON naming policy uses the built-in lowercase snake_case
 * policy, and Convert is a separate character-by-character converter.
 */
using System.Text;
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal static class SnakeCaseJsonNamingPolicy
{
    public static readonly JsonNamingPolicy Instance = JsonNamingPolicy.SnakeCaseLower;
}

internal static class SnakeCaseNaming
{
    public static string Convert(string name)
    {
        // Null and empty input are returned unchanged.
        if (string.IsNullOrEmpty(name))
        {
            return name;
        }

        // The four extra characters leave room for a few inserted underscores before the builder
        // grows.
        var builder = new StringBuilder(name.Length + 4);
        for (var index = 0; index < name.Length; index++)
        {
            char current = name[index];
            // Lowercase letters, digits and symbols are copied unchanged.
            if (!char.IsUpper(current))
            {
                builder.Append(current);
                continue;
            }

            bool previousIsWordCharacter = index > 0
                && (char.IsLower(name[index - 1]) || char.IsDigit(name[index - 1]));
            bool nextStartsLowercaseWord = index + 1 < name.Length
                && char.IsLower(name[index + 1]);

            // An underscore goes before an uppercase letter that follows a lowercase letter or
            // digit, or that starts a lowercase run. So "HTMLParser" becomes "html_parser",
            // because only P has a lowercase letter after it, and "Ga4Id" becomes "ga4_id". Index
            // 0 never gets one.
            if (index > 0 && (previousIsWordCharacter || nextStartsLowercaseWord))
            {
                builder.Append('_');
            }

            builder.Append(char.ToLowerInvariant(current));
        }

        return builder.ToString();
    }
}
