/*
 * Turns language codes into CultureInfo objects, either falling back to en-US or reporting failure
 * instead of throwing.
 */
namespace Dorvatix.CMS.AiAssistant.Helpers;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

internal static class CultureHelpers
{
    public static CultureInfo GetCultureInfo(string languageCode)
    {
        if (string.IsNullOrEmpty(languageCode))
        {
            return DefaultCultureInfo;
        }

        try
        {
            // Neutral codes become a specific culture, so "en" gives en-US. Unknown codes land in
            // the catch, since CultureNotFoundException is an ArgumentException.
            return CultureInfo.CreateSpecificCulture(languageCode);
        }
        catch (ArgumentException)
        {
            return DefaultCultureInfo;
        }
    }

    public static bool TryGetCultureInfo(string? languageCode, [NotNullWhen(true)] out CultureInfo? cultureInfo)
    {
        if (languageCode is null)
        {
            cultureInfo = null;
            return false;
        }

        try
        {
            // Unlike GetCultureInfo, neutral codes stay neutral here.
            cultureInfo = new CultureInfo(languageCode);
            return true;
        }
        catch (CultureNotFoundException)
        {
            cultureInfo = null;
            return false;
        }
    }

    public static CultureInfo DefaultCultureInfo = new("en-US");
}
