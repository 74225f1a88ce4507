/*
 * Init-only result of an aggregate query: the number of groups that matched, plus filtered click
 * and impression totals for both periods.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

internal sealed class GscAggregateQuerySummary
{
    public int MatchingGroups { get; init; }

    public int FilteredClicksTotal { get; init; }

    public int FilteredImpressionsTotal { get; init; }

    public int FilteredPreviousClicksTotal { get; init; }

    public int FilteredPreviousImpressionsTotal { get; init; }
}
