/*
 * Event metrics on their own: the same four figures a breakdown row carries beside its dimension
 * value.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record EventBreakdownMetricsApiModel
{
    public int EventCount { get; set; }
    public int ActiveUsers { get; set; }
    public int KeyEvents { get; set; }
    public decimal EventValue { get; set; }
}
