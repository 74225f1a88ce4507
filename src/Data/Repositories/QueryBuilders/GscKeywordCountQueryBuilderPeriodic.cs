/*
 * Builds a query that counts distinct keywords in each stored period of one period type for a site
 * mapping, optionally for one page. It returns one row per period, ordered by start date.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscKeywordCountQueryBuilderPeriodic
{
    public (string QueryString, Dictionary<string, object> Parameters) Build(
        Guid siteMappingId,
        DateTime fromDate,
        DateTime toDate,
        GscPeriodType periodType,
        Guid? gscPageId = null)
    {
        Dictionary<string, object> parameters = new()
        {
            ["siteMappingId"] = siteMappingId,
            ["fromDate"] = fromDate,
            ["toDate"] = toDate,
            ["periodType"] = (int)periodType
        };

        // The GscPageId key is added only when the page condition is appended, so the parameters
        // and the SQL stay in step.
        if (gscPageId != null)
            parameters["GscPageId"] = gscPageId;

        StringBuilder queryBuilder = new();
        _ = queryBuilder.AppendLine("SELECT");
        // DISTINCT counts a keyword once per period even when it appears on several pages.
        _ = queryBuilder.AppendLine("    COUNT(DISTINCT pk.GscKeywordId) AS Keywords,");
        _ = queryBuilder.AppendLine("    pk.StartDate,");
        _ = queryBuilder.AppendLine("    pk.EndDate");
        _ = queryBuilder.AppendLine("FROM tblDorvatixAiToolsGscPageKeywordPeriodic pk");
        _ = queryBuilder.AppendLine("INNER JOIN tblDorvatixAiToolsGscKeyword k");
        _ = queryBuilder.AppendLine("    ON k.Id = pk.GscKeywordId");
        _ = queryBuilder.AppendLine("WHERE");
        _ = queryBuilder.AppendLine("    k.SiteMappingId = @siteMappingId");
        _ = queryBuilder.AppendLine("    AND pk.PeriodType = @periodType");
        // Only periods that lie wholly inside fromDate to toDate are counted. A period that starts
        // before fromDate or ends after toDate is left out.
        _ = queryBuilder.AppendLine("    AND pk.StartDate >= @fromDate");
        _ = queryBuilder.AppendLine("    AND pk.EndDate <= @toDate");

        if (gscPageId != null)
            _ = queryBuilder.AppendLine("    AND pk.GscPageId = @GscPageId");

        _ = queryBuilder.AppendLine("GROUP BY");
        _ = queryBuilder.AppendLine("    pk.StartDate,");
        _ = queryBuilder.AppendLine("    pk.EndDate");
        _ = queryBuilder.AppendLine("ORDER BY");
        _ = queryBuilder.AppendLine("    pk.StartDate");

        return (queryBuilder.ToString(), parameters);
    }
}
