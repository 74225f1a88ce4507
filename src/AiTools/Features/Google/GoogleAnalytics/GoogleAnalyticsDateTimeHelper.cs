/*
 * Converts between DateTime and the two GA4 date texts: compact yyyyMMdd values read back from
 * report rows and dashed yyyy-MM-dd values sent in requests. Parsing is exact and
 * invariant-culture, so any other shape throws FormatException.
 */
using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

internal static class GoogleAnalyticsDateTimeHelper
{
    internal const string Ga4OutputDateFormat = "yyyyMMdd";
    internal const string Ga4InputDateFormat = "yyyy-MM-dd";

    public static DateTime ParseOutputDate(string value)
    {
        return DateTime.ParseExact(
            value,
            Ga4OutputDateFormat,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None);
    }

    public static DateTime ParseInputDate(string value)
    {
        return DateTime.ParseExact(
            value,
            Ga4InputDateFormat,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None);
    }

    /// <summary>
    /// A null date yields null rather than text.
    /// </summary>
    public static string? FormatGoogleInputDate(this DateTime? date)
    {
        return date?.ToString(Ga4InputDateFormat, CultureInfo.InvariantCulture);
    }
}
