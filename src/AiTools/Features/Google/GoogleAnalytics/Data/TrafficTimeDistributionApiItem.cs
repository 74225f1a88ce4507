/*
 * One hour's traffic figure, holding both its total value and its average per day.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficTimeDistributionApiItem
{
    public int Hour { get; set; }

    public decimal TotalValue { get; set; }

    public decimal AveragePerDay { get; set; }
}
