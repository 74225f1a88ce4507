/*
 * Shapes the content overview for a page's Google Analytics data: metrics for the current and
 * previous periods, plus a trend of dated points. Counts are long and default to zero. Averages
 * and rates are nullable decimals, so a missing value serializes as null rather than zero.
 */
using System.Text.Json.Serialization;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public abstract class PageGa4ResponseModel
{
    /// <summary>
    /// PropertyQuota is left out of the JSON when null instead of being written as null. Every
    /// model deriving from this base inherits that behaviour.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public GoogleAnalyticsPropertyQuotaModel? PropertyQuota { get; set; }
}

public class PageGa4ContentOverviewModel : PageGa4ResponseModel
{
    public PageGa4ContentOverviewMetricsModel Current { get; set; } = new();

    public PageGa4ContentOverviewMetricsModel Previous { get; set; } = new();

    public IEnumerable<PageGa4ContentTrendPointModel> Trend { get; set; } = [];
}

public class PageGa4ContentOverviewMetricsModel
{
    public long Views { get; set; }

    public decimal? AvgEngagementTimeSeconds { get; set; }

    public long EngagedSessions { get; set; }

    public long KeyEvents { get; set; }

    public decimal? EngagementRate { get; set; }

    public decimal? BounceRate { get; set; }

    public decimal? ViewsPerSession { get; set; }
}

public class PageGa4ContentTrendPointModel
{
    public DateRange DateRange { get; set; }

    public DateTime Date { get; set; }

    public long Views { get; set; }

    public decimal? AvgEngagementTimeSeconds { get; set; }

    public long EngagedSessions { get; set; }

    public long KeyEvents { get; set; }

    public decimal? EngagementRate { get; set; }

    public decimal? BounceRate { get; set; }

    public decimal? ViewsPerSession { get; set; }
}
