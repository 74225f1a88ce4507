/*
 * Holds the four Search Console metrics shared by page and keyword models, each starting as an
 * empty DecimalNumberModel rather than null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public abstract class StatisticModelBase
{
    public DecimalNumberModel Clicks { get; set; } = new();
    public DecimalNumberModel Ctr { get; set; } = new();
    public DecimalNumberModel Impressions { get; set; } = new();
    public DecimalNumberModel Position { get; set; } = new();
}

public class SummaryGraphRange
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public decimal Clicks { get; set; }
    public decimal Ctr { get; set; }
    public decimal Impressions { get; set; }
    public decimal Keywords { get; set; }
    /// <summary>
    /// Position and Views are nullable, so a period can lack them while the counts are always
    /// present.
    /// </summary>
    public decimal? Position { get; set; }
    public decimal? Views { get; set; }
}
