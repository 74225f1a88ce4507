/*
 * Builds a page list item from a page aggregate, daily or periodic position rows, two flags for
 * which data sources are configured, and a title callback. Both Build overloads pass the page id
 * and rows to PositionHistoryGraphRangeBuilder and call the callback once.
 * CreatePageStatisticModel then assembles the model. Search Console metrics and Analytics views
 * are emptied independently of each other when their source is unconfigured.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

internal static class PageStatisticModelBuilder
{
    public static PageStatisticListItemModel Build(
        GscPageAggregate item,
        IEnumerable<GscPagePositionProjected> positions,
        bool hasGoogleAnalyticSettings,
        bool hasGoogleSearchConsoleSettings,
        Func<string> getPageTitle)
    {
        IEnumerable<PositionHistoryGraphRange> positionGraphRanges = PositionHistoryGraphRangeBuilder.BuildGraphData(item.GscPageId, positions);
        // The title callback runs here, once for every item built, so any lookup it does repeats
        // for each page in a list.
        return CreatePageStatisticModel(item, positionGraphRanges, hasGoogleAnalyticSettings, hasGoogleSearchConsoleSettings, getPageTitle.Invoke());
    }

    public static PageStatisticListItemModel Build(
        GscPageAggregate item,
        IEnumerable<PeriodicPagePositionProjected> positions,
        bool hasGoogleAnalyticSettings,
        bool hasGoogleSearchConsoleSettings,
        Func<string> getPageTitle)
    {
        IEnumerable<PositionHistoryGraphRange> positionGraphRanges = PositionHistoryGraphRangeBuilder.BuildGraphData(item.GscPageId, positions);
        return CreatePageStatisticModel(item, positionGraphRanges, hasGoogleAnalyticSettings, hasGoogleSearchConsoleSettings, getPageTitle.Invoke());
    }

    private static PageStatisticListItemModel CreatePageStatisticModel(
        GscPageAggregate item,
        IEnumerable<PositionHistoryGraphRange> positionGraphRanges,
        bool hasGoogleAnalyticSettings,
        bool hasGoogleSearchConsoleSettings,
        string pageTitle)
    {
        return new PageStatisticListItemModel
        {
            Title = pageTitle,
            GscPageId = item.GscPageId,
            Url = item.Url,
            Clicks = CreateDecimalNumberModel(item.ClicksTotal, item.PreviousClicks, item.ClicksDifference, hasGoogleSearchConsoleSettings),
            Impressions = CreateDecimalNumberModel(item.ImpressionsTotal, item.PreviousImpressions, item.ImpressionsDifference, hasGoogleSearchConsoleSettings),
            Ctr = CreateDecimalNumberModel(item.CtrTotal, item.PreviousCtr, item.CtrDifference, hasGoogleSearchConsoleSettings),
            Position = CreateDecimalNumberModel(item.PositionTotal, item.PreviousPosition, item.PositionDifference, hasGoogleSearchConsoleSettings),

            Views = CreateDecimalNumberModel(item.ViewsTotal, item.PreviousViews, item.ViewsDifference, hasGoogleAnalyticSettings),

            Graph = positionGraphRanges
        };
    }

    /// <summary>
    /// Without settings a new default DecimalNumberModel is returned and the stored figures are
    /// dropped. For example, ViewsTotal 120 with hasGoogleAnalyticSettings false yields Views that
    /// hold none of the 120.
    /// </summary>
    private static DecimalNumberModel CreateDecimalNumberModel(decimal? total, decimal? previous, decimal? difference, bool hasSettings)
    {
        return hasSettings
            ? new DecimalNumberModel
            {
                Total = total,
                Previous = previous,
                Difference = difference
            }
            : new DecimalNumberModel();
    }
}
