/*
 * Response shapes for the device overview. There is a current and a previous snapshot, each a list
 * of per-device-category metrics, plus a trend of dated device lists and a currency code, all
 * wrapped in the shared result data response. Collections default to empty and snapshots to new
 * instances, so an unfilled response serializes with empty lists rather than nulls.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TechnologyDeviceOverviewMetricsModel
{
    public IEnumerable<TechnologyDeviceMetricsModel> Devices { get; set; } = [];
}

public class TechnologyDeviceMetricsModel : TrafficOverviewMetricsModel
{
    public string DeviceCategory { get; set; } = string.Empty;
}

public class TechnologyDeviceOverviewTrendItemModel
{
    public DateRange? DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public IEnumerable<TechnologyDeviceMetricsModel> Devices { get; set; } = [];
}

public class TechnologyDeviceOverviewModel
{
    public string CurrencyCode { get; set; } = string.Empty;

    /// <summary>The current date range metrics.</summary>
    public TechnologyDeviceOverviewMetricsModel Current { get; set; } = new();

    /// <summary>The previous date range metrics.</summary>
    public TechnologyDeviceOverviewMetricsModel Previous { get; set; } = new();

    /// <summary>The trend.</summary>
    public IEnumerable<TechnologyDeviceOverviewTrendItemModel> Trend { get; set; } = [];
}

public class GetTechnologyDeviceOverviewResponse : GoogleAnalyticsResultDataResponse<TechnologyDeviceOverviewModel>;
