/*
 * Defines the data returned by the retention endpoints. There is an overview with current and
 * previous metrics plus a trend, a cohort view made of named series with retention curves, and a
 * new-versus-returning mix with summaries and a trend. Each response type wraps one model in the
 * shared Google Analytics result response. Collections start as empty arrays and nested summaries
 * as new instances, so an unset model holds empty values instead of nulls. DateRange properties
 * start as default! and must be assigned by whatever builds the model.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class RetentionOverviewMetricsModel : TrafficOverviewMetricsModel
{
    public int Active1DayUsers { get; set; }
    public int Active7DayUsers { get; set; }
    public int Active28DayUsers { get; set; }
}

/// <summary>
/// Inherits every overview metric, so each trend point carries the same fields as the Current and
/// Previous summaries, plus its own date range.
/// </summary>
public class RetentionOverviewTrendItemModel : RetentionOverviewMetricsModel
{
    public Shared.DateRange DateRange { get; set; } = default!;

    /// <summary>
    /// Marked obsolete in favour of DateRange, so new code should read DateRange.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}

/// <summary>
/// One point of a cohort's retention curve, identified by its Offset and date range, with the
/// cohort's user counts and rate at that point.
/// </summary>
public class RetentionCurveItemModel
{
    public int Offset { get; set; }
    public Shared.DateRange DateRange { get; set; } = default!;
    public int CohortActiveUsers { get; set; }
    public int CohortTotalUsers { get; set; }
    public decimal RetentionRate { get; set; }
}

/// <summary>
/// One cohort series: its name, the date range it covers, its total users and its retention curve
/// points.
/// </summary>
public class RetentionCohortSeriesModel
{
    public string Name { get; set; } = string.Empty;
    public Shared.DateRange DateRange { get; set; } = default!;
    public int TotalUsers { get; set; }
    public IEnumerable<RetentionCurveItemModel> Retention { get; set; } = Array.Empty<RetentionCurveItemModel>();
}

public class RetentionUserMixItemModel
{
    public Shared.DateRange DateRange { get; set; } = default!;

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public int NewUsers { get; set; }
    public int ReturningUsers { get; set; }
    public int TotalUsers { get; set; }
}

/// <summary>
/// Period totals for the user mix, set beside each other as the Current and Previous values of the
/// overview model.
/// </summary>
public class RetentionUserMixSummaryModel
{
    public int NewUsers { get; set; }
    public int ReturningUsers { get; set; }
    public int TotalUsers { get; set; }
    public decimal ReturningUserRate { get; set; }
}

public class RetentionOverviewModel
{
    public string CurrencyCode { get; set; } = string.Empty;
    public PeriodLength Period { get; set; }
    public GscPeriodType PeriodType { get; set; }
    public RetentionOverviewMetricsModel Current { get; set; } = new();
    public RetentionOverviewMetricsModel Previous { get; set; } = new();
    public IEnumerable<RetentionOverviewTrendItemModel> Trend { get; set; } = Array.Empty<RetentionOverviewTrendItemModel>();
}

public class RetentionCohortModel
{
    public PeriodLength Period { get; set; }
    public GscPeriodType PeriodType { get; set; }
    public Shared.DateRange DateRange { get; set; } = default!;
    public IEnumerable<RetentionCohortSeriesModel> Cohorts { get; set; } = Array.Empty<RetentionCohortSeriesModel>();
}

public class RetentionUserMixOverviewModel
{
    public PeriodLength Period { get; set; }
    public GscPeriodType PeriodType { get; set; }
    public RetentionUserMixSummaryModel Current { get; set; } = new();
    public RetentionUserMixSummaryModel Previous { get; set; } = new();
    public IEnumerable<RetentionUserMixItemModel> Trend { get; set; } = Array.Empty<RetentionUserMixItemModel>();
}

public class GetRetentionOverviewResponse : GoogleAnalyticsResultDataResponse<RetentionOverviewModel>;

public class GetRetentionCohortResponse : GoogleAnalyticsResultDataResponse<RetentionCohortModel>;

public class GetRetentionUserMixOverviewResponse : GoogleAnalyticsResultDataResponse<RetentionUserMixOverviewModel>;
