/*
 * Mirrors the device overview shapes, with browser names in place of device categories. It holds
 * current and previous snapshots of per-browser metrics, a trend of dated browser lists and a
 * currency code, all returned through the shared result data response.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TechnologyBrowserOverviewMetricsModel
{
    public IEnumerable<TechnologyBrowserMetricsModel> Browsers { get; set; } = [];
}

public class TechnologyBrowserMetricsModel : TrafficOverviewMetricsModel
{
    public string Browser { get; set; } = string.Empty;
}

public class TechnologyBrowserOverviewTrendItemModel
{
    public DateRange? DateRange { get; set; }

    /// <summary>
    /// DateRange is nullable, and this Date falls back to DateTime's default when unset, so a
    /// reader cannot assume either one is always filled.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public IEnumerable<TechnologyBrowserMetricsModel> Browsers { get; set; } = [];
}

public class TechnologyBrowserOverviewModel
{
    public string CurrencyCode { get; set; } = string.Empty;

    /// <summary>The current date range metrics.</summary>
    public TechnologyBrowserOverviewMetricsModel Current { get; set; } = new();

    /// <summary>The previous date range metrics.</summary>
    public TechnologyBrowserOverviewMetricsModel Previous { get; set; } = new();

    /// <summary>The trend.</summary>
    public IEnumerable<TechnologyBrowserOverviewTrendItemModel> Trend { get; set; } = [];
}

public class GetTechnologyBrowserOverviewResponse : GoogleAnalyticsResultDataResponse<TechnologyBrowserOverviewModel>;
