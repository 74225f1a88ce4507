/*
 * Retention overview metrics add 1-, 7- and 28-day active user counts to the traffic overview
 * metrics, and each item labels them with a date range name.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record RetentionOverviewMetricsApiItem : TrafficOverviewMetricsApiModel
{
    public int Active1DayUsers
    {
        get;
        set;
    }

    public int Active7DayUsers
    {
        get;
        set;
    }

    public int Active28DayUsers
    {
        get;
        set;
    }
}

public record RetentionOverviewApiItem : RetentionOverviewMetricsApiItem
{
    public string? DateRangeName
    {
        get;
        set;
    } = string.Empty;
}
