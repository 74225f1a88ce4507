/*
 * Finds tokens such as ::Heading:: or ::sv-Heading:: in text and pairs each one with a property
 * value. Every ::…:: span is split on hyphens into an optional language and a property name. The
 * property text loader then reads that property in the token's language or, without one, in the
 * caller's language. Tokens whose value comes back null are left out, so callers receive only
 * tokens that can be replaced.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Tokens;

public class PropertyNameTokenParser : ITokenParser
{
    private readonly IPropertyTextLoader _propertyTextLoader;
    public const string PropertyPlaceholderToken = "::";
    public const char PropertyLanguageToken = '-';

    public PropertyNameTokenParser(IPropertyTextLoader propertyTextLoader)
    {
        _propertyTextLoader = propertyTextLoader;
    }

    public int Order => 10;

    public IEnumerable<(string Token, string ReplaceWith)> Parse(
        string text,
        ContentReference contentReference,
        string language,
        Dictionary<string, object> additionalData)
    {
        foreach (string matchedValue in ParseText(text))
        {
            // Example: "::sv-Heading::" gives language sv and property Heading, while
            // "::Heading::" gives a single part, so Heading is read in the caller's language.
            string[] parts = matchedValue.Replace(PropertyPlaceholderToken, string.Empty)
                .Split(PropertyLanguageToken);

            string propertyLanguage = parts.Length > 1
                ? parts[0]
                : null;

            string propertyName = propertyLanguage is null
                ? parts[0]
                : parts[1];

            propertyLanguage ??= language;

            // The success flag is ignored; the loader gets a two-letter code, or null when no
            // culture comes back.
            CultureHelpers.TryGetCultureInfo(propertyLanguage, out CultureInfo cultureInfo);
            var propertyValue = _propertyTextLoader.GetPropertyAsString(contentReference,
                propertyName, cultureInfo?.TwoLetterISOLanguageName, additionalData);

            if (propertyValue is not null)
            {
                yield return (matchedValue, propertyValue);
            }
        }
    }

    /// <summary>
    /// The lazy .*? stops at the nearest closing ::, so "::A:: and ::B::" yields two tokens, and
    /// since . skips newlines a token never spans lines.
    /// </summary>
    private static readonly Regex _propertyNameRegex =
        new("(::.*?::)", RegexOptions.Compiled);

    protected virtual IEnumerable<string> ParseText(string text)
    {
        foreach (Match match in _propertyNameRegex.Matches(text))
        {
            yield return match.Groups[1].Value;
        }
    }
}
