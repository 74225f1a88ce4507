/*
 * Finds ::name:: or ::lang-name:: tokens in prompt text and yields each token paired with that
 * property's text, loaded through the property text loader for the given content id. A language
 * prefix is used only when a culture resolves for it; otherwise the request language applies.
 * Tokens whose loaded text is null are left out of the results.
 */
using System.Text.RegularExpressions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;

namespace Dorvatix.CMS.AiAssistant.Tokens;

public class PropertyNameTokenParser : ITokenParser
{
    public const string _propertyPlaceholderToken = "::";

    public const char _propertyLanguageToken = '-';

    /// <summary>
    /// The lazy .*? makes "::a:: and ::b::" yield two tokens rather than one; without Singleline,
    /// the dot excludes newlines, so a token cannot span lines.
    /// </summary>
    private static readonly Regex _propertyNameRegex = new Regex("(::.*?::)", RegexOptions.Compiled);

    private readonly IPropertyTextLoader _propertyTextLoader;

    public PropertyNameTokenParser(IPropertyTextLoader propertyTextLoader)
    {
        _propertyTextLoader = propertyTextLoader;
    }

    public int Order => 10;

    /// <summary>
    /// The iterator is lazy, so nothing loads until the caller enumerates. Each token costs one
    /// loader call, so a token repeated in the text is loaded and yielded twice.
    /// </summary>
    public IEnumerable<(string, string)> Parse(string text, string contentId, string language, Dictionary<string, object> additionalData)
    {
        foreach (string parsedPropertyToken in ParseText(text))
        {
            // For example, "::en-Title::" splits to ["en","Title"], giving language "en" and
            // property "Title"; "::Title::" gives one part, so there is no language and the
            // property is "Title".
            var s = parsedPropertyToken.Replace("::", string.Empty).Split('-');
            var languageBranch = ((s.Length > 1) ? s[0] : null);
            var branch = ((languageBranch != null) ? s[1] : s[0]);

            var propertyText = _propertyTextLoader.GetPropertyAsString(contentId, branch, GetLanguageCode(languageBranch, language), additionalData);
            if (propertyText != null)
            {
                yield return (parsedPropertyToken, propertyText);
            }
        }
    }

    protected virtual IEnumerable<string> ParseText(string text)
    {
        foreach (Match match in _propertyNameRegex.Matches(text))
        {
            yield return match.Groups[1].Value;
        }
    }

    /// <summary>
    /// A prefix such as "xx", for which CultureHelpers finds no culture, yields the fallback
    /// language.
    /// </summary>
    protected virtual string GetLanguageCode(string languageCode, string fallbackLanguageCode)
    {
        if (languageCode == null)
        {
            return fallbackLanguageCode;
        }

        if (CultureHelpers.GetCultureInfo(languageCode) != null)
        {
            return languageCode;
        }

        return fallbackLanguageCode;
    }
}
