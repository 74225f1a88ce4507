/*
 * Summarizes geographic reach as a session total and counts of continents, countries, regions and
 * cities, plus a currency code.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetGeographicCoverageApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;
    /// <summary>
    /// Every total defaults to zero, so an unset count reads the same as zero.
    /// </summary>
    public int TotalSessions { get; set; }
    public int TotalContinents { get; set; }
    public int TotalCountries { get; set; }
    public int TotalRegions { get; set; }
    public int TotalCities { get; set; }
}
