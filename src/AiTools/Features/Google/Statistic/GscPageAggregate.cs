/*
 * Search Console aggregate for one page, identified by id and URL, with nullable view totals added
 * for both periods.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public class GscPageAggregate : GscAggregateBase
{
    public Guid GscPageId { get; set; }

    public decimal? ViewsTotal { get; set; }

    public decimal? PreviousViews { get; set; }

    public decimal? ViewsDifference { get; set; }

    public string Url { get; set; } = string.Empty;
}
