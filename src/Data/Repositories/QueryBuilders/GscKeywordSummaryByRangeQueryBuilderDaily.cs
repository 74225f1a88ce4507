/*
 * Daily form of the range summary, returning one row per date in the span; BETWEEN includes both
 * ends.
 */
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscKeywordSummaryByRangeQueryBuilderDaily : GscKeywordSummaryByRangeQueryBuilder
{
    protected override string TableName => "tblDorvatixAiToolsGscPageKeyword";

    protected override string BuildDateSelect()
    {
        return "pk.[Date]";
    }

    protected override string BuildDateGroupBy()
    {
        return "pk.[Date]";
    }

    protected override string BuildDateFilter(string alias, string fromParam, string toParam)
    {
        return $"{alias}.[Date] BETWEEN @{fromParam} AND @{toParam}";
    }

    protected override string GetPositionExpression(string alias)
    {
        // Position is an unweighted mean of the day's rows, unlike the impression-weighted
        // position in the keyword aggregation, and the cast gives four decimal places.
        return $"AVG(CAST({alias}.Position AS DECIMAL(18,4)))";
    }

    protected override void AppendJoins(StringBuilder sb)
    {
        _ = sb.AppendLine("LEFT JOIN tblDorvatixAiToolsGaPageViews pv ON pv.Id = pk.GscPageId");
    }
}
