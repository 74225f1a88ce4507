/*
 * Gives the keyword aggregation the daily table and single-date tests, so a row belongs to a range
 * when its date falls inside that range.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscKeywordAggregationQueryBuilderDaily : GscKeywordAggregationQueryBuilder
{
    protected override string TableName => "tblDorvatixAiToolsGscPageKeyword";

    protected override string SelectDateColumns()
    {
        return "pk.[Date]";
    }

    protected override string BuildIsCurrentCondition()
    {
        return "pk.[Date] BETWEEN @currentFrom AND @currentTo";
    }

    protected override string BuildIsPreviousCondition()
    {
        return "pk.[Date] BETWEEN @previousFrom AND @previousTo";
    }

    protected override string BuildBaseWhereCondition()
    {
        // BETWEEN includes both ends, and the span runs from the previous start to the current
        // end.
        return "pk.[Date] BETWEEN @previousFrom AND @currentTo";
    }
}
