/*
 * Keyword statistics identified by id and text, plus position-history graph points, which default
 * to an empty list.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public class KeywordStatisticModel : StatisticModelBase
{
    public Guid GscKeywordId { get; set; }

    public string Keyword { get; set; } = string.Empty;

    public List<PositionHistoryGraphRange> Graph { get; set; } = new();
}
