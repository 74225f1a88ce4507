/*
 * Chooses how long a cached GA4 report may live from the request's search text and end dates.
 * Searches get at most five minutes, reports whose range ends within two days of today in the
 * property's time zone get at most thirty, and everything else keeps the default; the caps never
 * lengthen a shorter default.
 */
using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal static class Ga4ReportCacheDurationHelper
{
    public const int RecentRangeCacheDurationSeconds = 30 * 60;
    public const int SearchCacheDurationSeconds = 5 * 60;

    public static bool HasDateRange(GetGoogleAnalyticsPropertyApiRequest request) => request.CacheEndDates.Any();

    public static bool HasSearchText(GetGoogleAnalyticsPropertyApiRequest request) => !string.IsNullOrWhiteSpace(request.CacheSearchText);

    public static int GetCacheDurationSeconds(
        GetGoogleAnalyticsPropertyApiRequest request,
        TimeZoneInfo reportingTimeZone,
        DateTimeOffset now,
        int defaultCacheDurationSeconds)
    {
        if (!string.IsNullOrWhiteSpace(request.CacheSearchText))
        {
            return Math.Min(defaultCacheDurationSeconds, SearchCacheDurationSeconds);
        }

        // Today is taken in the reporting time zone, so relative end dates match the property's
        // calendar rather than the server's.
        var propertyToday = TimeZoneInfo.ConvertTime(now, reportingTimeZone).Date;

        // Blank or unreadable end dates are dropped rather than failing the request.
        var endDates = request.CacheEndDates
            .Select(endDate => string.IsNullOrWhiteSpace(endDate) || !TryParseEndDate(endDate, propertyToday, out var parsedEndDate)
                ? (DateTime?)null
                : parsedEndDate)
            .Where(endDate => endDate is not null)
            .Select(endDate => endDate!.Value)
            .ToList();

        if (endDates.Count == 0)
        {
            return defaultCacheDurationSeconds;
        }

        // With today as day D, an end date of yesterday (D-1) counts as recent and a default of
        // 3600 becomes 1800; an end of 7daysAgo alone keeps 3600.
        if (!endDates.Any(endDate => endDate >= propertyToday.AddDays(-2)))
        {
            return defaultCacheDurationSeconds;
        }

        return Math.Min(defaultCacheDurationSeconds, RecentRangeCacheDurationSeconds);
    }

    private static bool TryParseEndDate(string value, DateTime propertyToday, out DateTime endDate)
    {
        if (DateTime.TryParseExact(value, ["yyyy-MM-dd", "yyyyMMdd"], CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate))
        {
            endDate = endDate.Date;
            return true;
        }

        if (string.Equals(value, "today", StringComparison.OrdinalIgnoreCase))
        {
            endDate = propertyToday;
            return true;
        }

        if (string.Equals(value, "yesterday", StringComparison.OrdinalIgnoreCase))
        {
            endDate = propertyToday.AddDays(-1);
            return true;
        }

        const string daysAgoSuffix = "daysAgo";
        // Reads the count before the suffix, so 28daysAgo means 28 days before the property's
        // today.
        if (value.EndsWith(daysAgoSuffix, StringComparison.OrdinalIgnoreCase)
            && int.TryParse(value.AsSpan(0, value.Length - daysAgoSuffix.Length), out var daysAgo))
        {
            endDate = propertyToday.AddDays(-daysAgo);
            return true;
        }

        endDate = default;
        return false;
    }
}
