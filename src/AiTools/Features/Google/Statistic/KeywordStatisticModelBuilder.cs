/*
 * Turns one keyword's aggregated Search Console figures and its position history into a
 * KeywordStatisticModel. The two Build overloads accept either daily or periodic position rows and
 * reduce them to PositionHistoryGraphRange entries for this keyword. Both then hand off to
 * CreateKeywordStatisticModel, which copies totals, previous values and differences unchanged.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

internal static class KeywordStatisticModelBuilder
{
    public static KeywordStatisticModel Build(GscKeywordAggregate item, IEnumerable<GscKeywordPositionProjected> positions)
    {
        // Each daily row becomes a range whose From and To are the same date. Null rows and rows
        // of other keywords are dropped, so one shared positions list can be passed for many
        // keywords.
        var graphRanges = positions
                          .Where(x => x != null && x.GscKeywordId == item.GscKeywordId)
                          .Select(p => new PositionHistoryGraphRange { From = p.Date, To = p.Date, Position = p.Position })
                          .OrderBy(x => x.Date)
                          .ToList();

        return CreateKeywordStatisticModel(item, graphRanges);
    }

    public static KeywordStatisticModel Build(GscKeywordAggregate item, IEnumerable<GscKeywordPositionPeriodicProjected> positions)
    {
        // Periodic rows keep their start and end dates and are ordered by start date. When no row
        // matches this keyword, the graph is empty.
        var graphRanges = positions
                          .Where(x => x != null && x.GscKeywordId == item.GscKeywordId)
                          .Select(p => new PositionHistoryGraphRange { From = p.StartDate, To = p.EndDate, Position = p.Position })
                          .OrderBy(x => x.From)
                          .ToList();

        return CreateKeywordStatisticModel(item, graphRanges);
    }

    private static KeywordStatisticModel CreateKeywordStatisticModel(
        GscKeywordAggregate item,
        List<PositionHistoryGraphRange> positionGraphRanges)
    {
        // Unlike the page builder there is no settings check, so every value, including nulls, is
        // copied as it is.
        return new KeywordStatisticModel
        {
            GscKeywordId = item.GscKeywordId,
            Keyword = item.Keyword,
            Clicks = new DecimalNumberModel
            {
                Total = item.ClicksTotal,
                Previous = item.PreviousClicks,
                Difference = item.ClicksDifference
            },
            Impressions = new DecimalNumberModel
            {
                Total = item.ImpressionsTotal,
                Previous = item.PreviousImpressions,
                Difference = item.ImpressionsDifference
            },
            Ctr = new DecimalNumberModel
            {
                Total = item.CtrTotal,
                Previous = item.PreviousCtr,
                Difference = item.CtrDifference
            },
            Position = new DecimalNumberModel
            {
                Total = item.PositionTotal,
                Previous = item.PreviousPosition,
                Difference = item.PositionDifference
            },
            Graph = positionGraphRanges
        };
    }
}
