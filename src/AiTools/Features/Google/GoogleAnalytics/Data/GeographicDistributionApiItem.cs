/*
 * One location with its value for the metric that the distribution result names.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GeographicDistributionApiItem
{
    public string Location { get; set; } = string.Empty;

    public decimal Value { get; set; }
}
