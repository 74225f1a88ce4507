/*
 * One sessions count per channel group within a named date range, giving a single point in a
 * traffic acquisition trend.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficAcquisitionTrendApiItem
{
    public string DateRangeName { get; set; } = string.Empty;
    public string ChannelGroup { get; set; } = string.Empty;
    public DateRange DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public int Sessions { get; set; }
}
