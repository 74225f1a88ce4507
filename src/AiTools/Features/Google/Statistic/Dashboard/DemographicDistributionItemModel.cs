/*
 * One distribution slice: a dimension value, its metric value and an optional share.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DemographicDistributionItemModel
{
    public string DimensionValue { get; set; } = string.Empty;
    public decimal Value { get; set; }
    public decimal? Percentage { get; set; }
}
