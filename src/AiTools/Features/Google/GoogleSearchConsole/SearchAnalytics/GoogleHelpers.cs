/*
 * Formats optional DateTimes as hyphenated year-month-day strings for Google report requests.
 */
using System;
using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics
{
    public static class GoogleHelpers
    {
        const string _dateTimeFormat = "yyyy-MM-dd";

        public static string FormatGoogleDate(this DateTime? date)
        {
            // Invariant culture keeps the output the same whatever the server culture is, and a
            // null input returns null.
            return date?.ToString(_dateTimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
