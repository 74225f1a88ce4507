/*
 * A template for a query that totals clicks and impressions and derives a position for each date
 * group of one site mapping over a date span. Subclasses supply the table, the date select, the
 * grouping, the date filter and the position expression, and two optional hooks add joins and
 * extra conditions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal abstract class GscKeywordSummaryByRangeQueryBuilder
{
    protected abstract string TableName { get; }
    protected abstract string BuildDateSelect();
    protected abstract string BuildDateGroupBy();
    protected abstract string BuildDateFilter(string alias, string fromParam, string toParam);
    protected abstract string GetPositionExpression(string alias);

    /// <summary>
    /// This text goes after the keyword join and before WHERE, so it must contain only join
    /// clauses.
    /// </summary>
    protected virtual void AppendJoins(StringBuilder sb)
    {
    }

    /// <summary>
    /// This text is appended after the date filter, so each line must begin with AND.
    /// </summary>
    protected virtual void AppendAdditionalWhere(StringBuilder sb)
    {
    }

    public virtual (string QueryString, Dictionary<string, object> Parameters) Build(
        Guid siteMappingId, DateTime currentFrom,
        DateTime currentTo)
    {
        StringBuilder queryBuilder = new();
        _ = queryBuilder.AppendLine("SELECT");
        _ = queryBuilder.AppendLine($"{BuildDateSelect()},");
        // Within a group, the sums cover every keyword and page of the site.
        _ = queryBuilder.AppendLine($"SUM(pk.Clicks) AS Clicks,");
        _ = queryBuilder.AppendLine($"SUM(pk.Impressions) AS Impressions,");
        _ = queryBuilder.AppendLine($"{GetPositionExpression("pk")} AS Position");
        _ = queryBuilder.AppendLine($"FROM {TableName} pk");
        _ = queryBuilder.AppendLine("INNER JOIN tblDorvatixAiToolsGscKeyword k");
        _ = queryBuilder.AppendLine("    ON k.Id = pk.GscKeywordId");
        AppendJoins(queryBuilder);
        _ = queryBuilder.AppendLine("WHERE");
        _ = queryBuilder.AppendLine("    k.SiteMappingId = @siteMappingId");
        _ = queryBuilder.AppendLine($"    AND {BuildDateFilter("pk", "currentFrom", "currentTo")}");
        AppendAdditionalWhere(queryBuilder);
        _ = queryBuilder.AppendLine($"GROUP BY {BuildDateGroupBy()}");

        Dictionary<string, object> parameters = new()
        {
            ["siteMappingId"] = siteMappingId,
            ["currentFrom"] = currentFrom,
            ["currentTo"] = currentTo
        };

        return (queryBuilder.ToString(), parameters);
    }
}
