/*
 * Adds page identity, an optional title and page views to the shared search metrics; list items
 * also carry a position history graph.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public class PageStatisticModelBase : StatisticModelBase
{
    public Guid GscPageId { get; set; }
    public string Url { get; set; } = string.Empty;
    public string? Title { get; set; }

    public DecimalNumberModel Views { get; set; } = new();
}

public class PageStatisticListItemModel : PageStatisticModelBase
{
    public IEnumerable<PositionHistoryGraphRange> Graph { get; set; } = [];
}
