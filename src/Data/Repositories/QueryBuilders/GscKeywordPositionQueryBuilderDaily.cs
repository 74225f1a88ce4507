/*
 * Builds a query that returns, for each requested keyword and date, its position averaged over
 * every page it ranks on, limited to one site mapping.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvatix.CMS.AiAssistant.Data.Tvp;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscKeywordPositionQueryBuilderDaily : GscKeywordPositionQueryBuilder
{
    public override (string SqlQueryString, Dictionary<string, object> Parameters)
        Build(Guid siteMappingId, IEnumerable<Guid> gscKeywordIds, DateTime fromDate, DateTime toDate)
    {
        StringBuilder queryBuilder = new();
        _ = queryBuilder.AppendLine("SELECT");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId,");
        _ = queryBuilder.AppendLine("    pk.[Date],");
        // The average is a plain mean over page rows and is not weighted by impressions. Casting
        // to DECIMAL(18,4) first makes the result a decimal with four places.
        _ = queryBuilder.AppendLine("    AVG(CAST(pk.Position AS DECIMAL(18,4))) AS Position");
        _ = queryBuilder.AppendLine("FROM tblDorvatixAiToolsGscPageKeyword pk");
        // The keyword ids arrive as a table-valued parameter that is joined like a table. An empty
        // list returns no rows, and a repeated id repeats every row evenly, which leaves the
        // averages unchanged.
        _ = queryBuilder.AppendLine("INNER JOIN @gscKeywordIds ids");
        _ = queryBuilder.AppendLine("    ON ids.Id = pk.GscKeywordId");
        _ = queryBuilder.AppendLine("INNER JOIN tblDorvatixAiToolsGscKeyword k");
        _ = queryBuilder.AppendLine("    ON k.Id = pk.GscKeywordId");
        _ = queryBuilder.AppendLine("WHERE");
        _ = queryBuilder.AppendLine("    k.SiteMappingId = @siteMappingId");
        // BETWEEN includes both fromDate and toDate.
        _ = queryBuilder.AppendLine("    AND pk.[Date] BETWEEN @fromDate AND @toDate");
        _ = queryBuilder.AppendLine("GROUP BY");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId,");
        _ = queryBuilder.AppendLine("    pk.[Date]");
        _ = queryBuilder.AppendLine("ORDER BY");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId, pk.[Date];");

        Dictionary<string, object> parameters = new()
        {
            ["siteMappingId"] = siteMappingId,
            ["fromDate"] = fromDate,
            ["toDate"] = toDate,
            ["gscKeywordIds"] = GuidParameterTable.CreateTvpDataTable(gscKeywordIds)
        };

        return (queryBuilder.ToString(), parameters);
    }
}
