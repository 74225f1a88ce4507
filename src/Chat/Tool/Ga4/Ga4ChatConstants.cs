/*
 * Names of the GA4 chat tools, six for the current page and one for the whole site, with their
 * argument names, period choices and error codes.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal static class Ga4ChatConstants
{
    public const string AudienceOverviewToolName = "get_current_page_ga4_audience_overview";
    public const string AudienceBreakdownToolName = "get_current_page_ga4_audience_breakdown";
    public const string ContentOverviewToolName = "get_current_page_ga4_content_overview";
    public const string EventsToolName = "get_current_page_ga4_events";
    public const string LinksToolName = "get_current_page_ga4_links";
    public const string DownloadsToolName = "get_current_page_ga4_downloads";
    /// <summary>
    /// The only tool name here without the get_current_page_ prefix.
    /// </summary>
    public const string SiteOverviewToolName = "get_site_ga4_overview";

    public static class Errors
    {
        public const string InvalidArguments = "invalid_arguments";
        public const string QueryFailed = "query_failed";
        public const string SiteGa4MappingUnavailable = "site_ga4_mapping_unavailable";
    }

    public static class Parameters
    {
        public const string Period = "period";
        public const string Limit = "limit";
        public const string Dimension = "dimension";
        public const string OnlyKeyEvent = "only_key_event";
    }

    /// <summary>
    /// These carry a period_ prefix, while the search console periods use last_ for the same spans,
    /// so values from one set are not valid in the other.
    /// </summary>
    public static class Periods
    {
        public const string Period7Days = "period_7_days";
        public const string Period14Days = "period_14_days";
        public const string Period28Days = "period_28_days";
        public const string Period6Weeks = "period_6_weeks";
        public const string Period12Weeks = "period_12_weeks";
        public const string Period6Months = "period_6_months";
    }
}
