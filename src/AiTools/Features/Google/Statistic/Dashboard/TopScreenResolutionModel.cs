/*
 * Result for the single top screen resolution: its label, its session count, its share held in a
 * decimal Percentage, and a per-period session trend, wrapped in the shared result data response.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TopScreenResolutionModel
{
    public string Resolution { get; set; } = string.Empty;

    public int Sessions { get; set; }

    public decimal Percentage { get; set; }

    public IEnumerable<TopScreenResolutionTrendItemModel> Trend { get; set; } = [];
}

public class TopScreenResolutionTrendItemModel
{
    public DateRange? DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public int Sessions { get; set; }
}

public class GetTopScreenResolutionResponse : GoogleAnalyticsResultDataResponse<TopScreenResolutionModel>;
