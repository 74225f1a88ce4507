/*
 * Fixed size figures for each kind of cached data, in kilobytes as the names and trailing comments
 * show. They range from a one-kilobyte dashboard-generation entry up to half a gigabyte for very
 * large analytics reports.
 */
namespace Dorvatix.CMS.AiAssistant.Infrastructure.Caching;

/// <summary>
/// The internal const values are compiled into each use site in this assembly, so the class holds
/// no state and needs no setup.
/// </summary>
internal static class AiAssistantCacheEntrySizes
{
    internal const long GoogleAnalyticsRealtimeKilobytes = 128;
    internal const long GoogleAnalyticsSmallReportKilobytes = 256;
    internal const long GoogleAnalyticsTopNReportKilobytes = 1024;
    internal const long GoogleAnalyticsSocialTrendKilobytes = 4096;
    internal const long GoogleAnalyticsTrendReportKilobytes = 131072; // 128 MB
    internal const long GoogleAnalyticsLargeReportKilobytes = 262144; // 256 MB
    internal const long GoogleAnalyticsVeryLargeReportKilobytes = 524288; // 512 MB
    internal const long GoogleAnalyticsKeyEventsKilobytes = 64;
    internal const long AdditionalContextsKilobytes = 65536; // 64 MB
    internal const long GoogleConnectionsKilobytes = 400;
    internal const long GoogleAdsLanguageConstantsKilobytes = 1024; // 1 MB
    internal const long SiteMappingsKilobytes = 2048; // 2 MB
    internal const long ConnectorSettingsKilobytes = 16;
    internal const long SmallLookupKilobytes = 64;
    internal const long FailedLookupKilobytes = 128;
    internal const long ProductUpdatesFirstPageKilobytes = 128;
    internal const long GoogleAnalyticsDashboardGenerationKilobytes = 1;
}
