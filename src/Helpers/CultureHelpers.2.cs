using System;
using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.Helpers;

public static class CultureHelpers
{
    /// <summary>
    /// Fallback display name used when no culture can be built from the code.
    /// </summary>
    public const string DefaultLanguage = "English (United States)";

    /// <summary>
    /// Get <see cref="CultureInfo"/> by language code
    /// </summary>
    /// <param name="languageCode">The language code</param>
    /// <returns>The <see cref="CultureInfo"/></returns>
    public static CultureInfo GetCultureInfo(string languageCode)
    {
        // Empty input would map to the invariant culture, so it is treated as unknown instead.
        if (string.IsNullOrEmpty(languageCode))
        {
            return null;
        }

        try
        {
            // A neutral code such as "en" becomes a specific culture like "en-US"; unknown codes
            // throw ArgumentException.
            return CultureInfo.CreateSpecificCulture(languageCode);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// Get Cms language name
    /// </summary>
    /// <param name="languageCode">The language code</param>
    /// <param name="defaultLanguage">The language to return if languageCode is not found</param>
    /// <returns>The Cms language name</returns>
    public static string GetLanguage(string languageCode, string defaultLanguage = DefaultLanguage)
    {
        CultureInfo cultureInfo = GetCultureInfo(languageCode);

        if (cultureInfo == null)
        {
            return defaultLanguage;
        }

        // DisplayName follows the current UI culture, so the text depends on the server's
        // localization.
        return cultureInfo.DisplayName;
    }
}
