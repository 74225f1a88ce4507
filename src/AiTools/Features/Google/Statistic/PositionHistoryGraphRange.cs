/*
 * Builds position-history graph points for one page from either daily or periodic projections.
 * Each point keeps its range internally and exposes a Date only when that range falls within a
 * single day.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public class PositionHistoryGraphRange
{
    public DateTime? Date
    {
        get => From.Date == To.Date ? From : null;
    }

    public decimal Position { get; set; }

    internal DateTime From { get; set; }

    internal DateTime To { get; set; }
}

internal static class PositionHistoryGraphRangeBuilder
{
    public static IEnumerable<PositionHistoryGraphRange> BuildGraphData(Guid gscPageId, IEnumerable<GscPagePositionProjected> positions)
    {
        // Drops nulls and rows for other pages. Daily points always have a Date, because From
        // equals To, so ordering by Date sorts them chronologically.
        return positions.Where(x => x is not null && x.GscPageId == gscPageId)
            .Select(x => new PositionHistoryGraphRange { From = x.Date, To = x.Date, Position = x.Position })
            .OrderBy(x => x.Date);
    }

    public static IEnumerable<PositionHistoryGraphRange> BuildGraphData(Guid gscPageId, IEnumerable<PeriodicPagePositionProjected> positions)
    {
        // Periodic points are ordered by From. Their Date stays null unless both ends fall on the
        // same calendar day.
        return positions.Where(x => x is not null && x.GscPageId == gscPageId)
            .Select(x => new PositionHistoryGraphRange
            {
                From = x.StartDate,
                To = x.EndDate,
                Position = x.Position
            })
            .OrderBy(x => x.From);
    }
}
