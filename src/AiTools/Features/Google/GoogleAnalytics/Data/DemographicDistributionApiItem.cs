/*
 * One slice of a demographic distribution: a dimension value and its metric value.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record DemographicDistributionApiItem
{
    public string DimensionValue { get; set; } = string.Empty;
    public decimal Value { get; set; }
}
