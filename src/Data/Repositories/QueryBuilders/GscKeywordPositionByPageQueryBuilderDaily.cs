/*
 * Builds a query that returns every daily position row for one page between two dates. Rows are
 * ordered by keyword and then date, so each keyword's series comes back in consecutive rows.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscKeywordPositionByPageQueryBuilderDaily : GscKeywordPositionByPageQueryBuilder
{
    public override (string QueryString, Dictionary<string, object> Parameters) Build(
        Guid siteMappingId,
        Guid gscPageId,
        DateTime fromDate,
        DateTime toDate)
    {
        StringBuilder queryBuilder = new();
        _ = queryBuilder.AppendLine("SELECT");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId,");
        _ = queryBuilder.AppendLine("    pk.[Date],");
        // Positions are returned per row with no aggregation, unlike the keyword position queries,
        // which average across pages.
        _ = queryBuilder.AppendLine("    pk.Position");
        _ = queryBuilder.AppendLine("FROM tblDorvatixAiToolsGscPageKeyword pk");
        _ = queryBuilder.AppendLine("WHERE");
        _ = queryBuilder.AppendLine("    pk.GscPageId = @gscPageId");
        // BETWEEN includes both fromDate and toDate.
        _ = queryBuilder.AppendLine("    AND pk.[Date] BETWEEN @fromDate AND @toDate");
        _ = queryBuilder.AppendLine("ORDER BY");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId,");
        _ = queryBuilder.AppendLine("    pk.[Date];");

        Dictionary<string, object> parameters = new()
        {
            ["gscPageId"] = gscPageId,
            ["fromDate"] = fromDate,
            ["toDate"] = toDate
        };

        return (queryBuilder.ToString(), parameters);
    }
}
