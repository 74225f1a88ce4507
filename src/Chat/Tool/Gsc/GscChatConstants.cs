/*
 * Constants for the search console query tool and its capacity tool. They cover argument names,
 * period and granularity values, sort keys, result and text limits, the date format and error
 * codes, several of which repeat numbers held in other constants.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Gsc;

internal static class GscChatConstants
{
    public const string ToolName = "query_gsc";
    public const string CapacityToolName = "gsc_capacity";
    public const string PageDimension = "page";
    public const string QueryDimension = "query";
    public const string Last7Days = "last_7_days";
    public const string Last14Days = "last_14_days";
    public const string Last28Days = "last_28_days";
    public const string Last6Weeks = "last_6_weeks";
    public const string Last12Weeks = "last_12_weeks";
    public const string Last6Months = "last_6_months";
    /// <summary>
    /// The one period value with no fixed span; start_date and end_date and
    /// CustomRangeRequiresDates sit alongside it.
    /// </summary>
    public const string CustomPeriod = "custom";
    public const string ClicksSort = "clicks";
    public const string ImpressionsSort = "impressions";
    public const string CtrSort = "ctr";
    public const string ClicksChangeSort = "clicks_change";
    public const string ImpressionsChangeSort = "impressions_change";
    /// <summary>
    /// 56 days is eight weeks, four days short of DailyRetentionDays. Two 28-day windows back to
    /// back total exactly 56, while two six-week windows total 84.
    /// </summary>
    public const int MaximumDailyWindowDays = 56;
    public const int DailyRetentionDays = 60;
    /// <summary>
    /// The same 256 is used by the assessment constants.
    /// </summary>
    public const int MaximumSearchTextLength = 256;
    public const int MaximumResultLimit = 20;
    /// <summary>
    /// The default of 10 is half the maximum of 20.
    /// </summary>
    public const int DefaultResultLimit = 10;
    /// <summary>
    /// In .NET format strings MM is month and mm is minutes, so the case of this pattern matters.
    /// </summary>
    public const string DateFormat = "yyyy-MM-dd";

    /// <summary>
    /// Labels for bucket boundaries: weeks run Monday to Sunday and months follow the calendar.
    /// </summary>
    public static class CapacityManifest
    {
        public const string WeeklyBucket = "Monday-Sunday";
        public const string MonthlyBucket = "calendar-month";
    }

    public static class ErrorCodes
    {
        public const string InvalidArguments = "invalid_arguments";
        public const string QueryFailed = "query_failed";
        public const string GscNotConnected = "gsc_not_connected";
        public const string GscDataNotSynced = "gsc_data_not_synced";
        public const string ComparisonExceedsDailyRetention = "comparison_exceeds_daily_retention";
        public const string DateRangeUnsupported = "date_range_unsupported";
        /// <summary>
        /// The code text spells the date pattern as yyyy_mm_dd, matching DateFormat only in shape.
        /// </summary>
        public const string CustomRangeRequiresDates = "custom_range_requires_yyyy_mm_dd_dates";
        /// <summary>
        /// The text embeds 1 and 56, so it must change with MaximumDailyWindowDays.
        /// </summary>
        public const string DailyRangeOutOfBounds = "daily_range_must_be_between_1_and_56_days";
        public const string WeeklyRangeOutOfBounds = "weekly_range_out_of_bounds";
        public const string MonthlyRangeOutOfBounds = "monthly_range_out_of_bounds";
        public const string RangeNotFullySynced = "requested_range_is_not_fully_synced";
        public const string RangeExceedsRetention = "requested_range_exceeds_daily_retention";
    }

    public static class Granularities
    {
        public const string Daily = "daily";
        public const string Weekly = "weekly";
        public const string Monthly = "monthly";
    }

    public static class ParameterNames
    {
        public const string Dimension = "dimension";
        public const string Period = "period";
        public const string Granularity = "granularity";
        public const string StartDate = "start_date";
        public const string EndDate = "end_date";
        public const string PageUrlContains = "page_url_contains";
        public const string QueryContains = "query_contains";
        public const string CompareToPrevious = "compare_to_previous";
        public const string MinimumClicks = "minimum_clicks";
        public const string MaximumClicks = "maximum_clicks";
        public const string MinimumImpressions = "minimum_impressions";
        public const string MaximumImpressions = "maximum_impressions";
        public const string ClicksEqual = "clicks_equal";
        public const string MinimumCtr = "minimum_ctr";
        public const string MaximumCtr = "maximum_ctr";
        public const string SortBy = "sort_by";
        public const string SortDescending = "sort_descending";
        public const string Limit = "limit";
    }
}
