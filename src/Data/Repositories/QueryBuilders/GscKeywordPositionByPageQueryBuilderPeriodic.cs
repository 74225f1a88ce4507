/*
 * Builds a query that returns stored period positions for one page of a site mapping, limited to
 * one period type. Rows are ordered by keyword and then period start.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscKeywordPositionByPageQueryBuilderPeriodic : GscKeywordPositionByPageQueryBuilder
{
    private GscPeriodType _periodType;

    public GscKeywordPositionByPageQueryBuilderPeriodic(GscPeriodType periodType)
    {
        _periodType = periodType;
    }

    public override (string QueryString, Dictionary<string, object> Parameters) Build(
        Guid siteMappingId,
        Guid gscPageId,
        DateTime fromDate,
        DateTime toDate)
    {
        StringBuilder queryBuilder = new();
        _ = queryBuilder.AppendLine("SELECT");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId,");
        _ = queryBuilder.AppendLine("    pk.[StartDate],");
        _ = queryBuilder.AppendLine("    pk.[EndDate],");
        _ = queryBuilder.AppendLine("    pk.Position");
        _ = queryBuilder.AppendLine("FROM tblDorvatixAiToolsGscPageKeywordPeriodic pk");
        // The join to the page table is what limits rows to the site mapping, so a page from
        // another mapping returns no rows.
        _ = queryBuilder.AppendLine("INNER JOIN tblDorvatixAiToolsGscPage p");
        _ = queryBuilder.AppendLine("    ON p.Id = pk.GscPageId");
        _ = queryBuilder.AppendLine("WHERE");
        _ = queryBuilder.AppendLine("    p.SiteMappingId = @siteMappingId");
        _ = queryBuilder.AppendLine("    AND pk.GscPageId = @gscPageId");
        // Only periods wholly inside the span are returned: StartDate must be on or after
        // fromDate, and EndDate on or before toDate.
        _ = queryBuilder.AppendLine("    AND pk.StartDate >= @fromDate");
        _ = queryBuilder.AppendLine("    AND pk.EndDate <= @toDate");
        _ = queryBuilder.AppendLine("    AND pk.PeriodType = @periodType");
        _ = queryBuilder.AppendLine("ORDER BY");
        _ = queryBuilder.AppendLine("    pk.GscKeywordId,");
        _ = queryBuilder.AppendLine("    pk.[StartDate];");

        Dictionary<string, object> parameters = new()
        {
            ["siteMappingId"] = siteMappingId,
            ["gscPageId"] = gscPageId,
            ["fromDate"] = fromDate,
            ["toDate"] = toDate,
            ["periodType"] = (int)_periodType
        };

        return (queryBuilder.ToString(), parameters);
    }
}
