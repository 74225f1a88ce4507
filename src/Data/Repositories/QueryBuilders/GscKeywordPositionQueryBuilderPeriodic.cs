/*
 * Builds a query that returns, for each requested keyword and each stored period of one type, the
 * position averaged over pages. Results are limited to one site mapping and ordered by keyword and
 * then period start.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvatix.CMS.AiAssistant.Data.Tvp;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscKeywordPositionQueryBuilderPeriodic : GscKeywordPositionQueryBuilder
{
    private readonly GscPeriodType _periodType;

    public GscKeywordPositionQueryBuilderPeriodic(GscPeriodType periodType)
    {
        _periodType = periodType;
    }

    public override (string SqlQueryString, Dictionary<string, object> Parameters)
        Build(Guid siteMappingId, IEnumerable<Guid> gscKeywordIds, DateTime fromDate, DateTime toDate)
    {
        StringBuilder queryBuilder = new();
        _ = queryBuilder.AppendLine("SELECT");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId,");
        _ = queryBuilder.AppendLine("    pk.[StartDate],");
        _ = queryBuilder.AppendLine("    pk.[EndDate],");
        // A plain mean over page rows that is not weighted by impressions; the cast makes the
        // result DECIMAL(18,4).
        _ = queryBuilder.AppendLine("    AVG(CAST(pk.Position AS DECIMAL(18,4))) AS Position");
        _ = queryBuilder.AppendLine("FROM tblDorvatixAiToolsGscPageKeywordPeriodic pk");
        // The keyword ids come as a table-valued parameter, and only ids linked to the site
        // mapping through the keyword table produce rows.
        _ = queryBuilder.AppendLine("INNER JOIN @gscKeywordIds ids");
        _ = queryBuilder.AppendLine("    ON ids.Id = pk.GscKeywordId");
        _ = queryBuilder.AppendLine("INNER JOIN tblDorvatixAiToolsGscKeyword k");
        _ = queryBuilder.AppendLine("    ON k.Id = pk.GscKeywordId");
        _ = queryBuilder.AppendLine("WHERE");
        _ = queryBuilder.AppendLine("    k.SiteMappingId = @siteMappingId");
        _ = queryBuilder.AppendLine("    AND pk.PeriodType = @_periodType");
        // This is a containment test, not an overlap test: a period that starts before fromDate or
        // ends after toDate is excluded, so a span that cuts through a period drops that period.
        _ = queryBuilder.AppendLine("    AND pk.StartDate >= @fromDate");
        _ = queryBuilder.AppendLine("    AND pk.EndDate <= @toDate");
        _ = queryBuilder.AppendLine("GROUP BY");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId,");
        _ = queryBuilder.AppendLine("    pk.[StartDate],");
        _ = queryBuilder.AppendLine("    pk.[EndDate]");
        _ = queryBuilder.AppendLine("ORDER BY");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId,");
        _ = queryBuilder.AppendLine("    pk.[StartDate];");

        Dictionary<string, object> parameters = new()
        {
            ["siteMappingId"] = siteMappingId,
            ["fromDate"] = fromDate,
            ["toDate"] = toDate,
            ["_periodType"] = (int)_periodType,
            ["gscKeywordIds"] = GuidParameterTable.CreateTvpDataTable(gscKeywordIds)
        };

        return (queryBuilder.ToString(), parameters);
    }
}
