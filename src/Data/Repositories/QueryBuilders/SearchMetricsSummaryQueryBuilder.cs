/*
 * Builds a site-wide SQL summary that compares clicks, impressions and, optionally, keyword counts
 * and average position between a current and a previous window derived from a period length. A CTE
 * named Base first gathers the subclass table's rows for the site's keywords within the overall
 * date span. The outer SELECT then applies per-window conditional aggregates to Base. Subclasses
 * supply the table, date columns and predicates, and may add parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using GscKeywordProjected = Dorvatix.CMS.AiAssistant.Data.Entities.GscPageKeyword;
using GscTotalSummaryProjected = Dorvatix.CMS.AiAssistant.Data.Entities.SearchMetricsSummaryProjected;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal abstract class SearchMetricsSummaryQueryBuilder
{
    protected abstract string TableName { get; }
    /// <summary>
    /// Must select every date column that the current and previous conditions read, because those
    /// conditions run against Base, not against the table.
    /// </summary>
    protected abstract string SelectDateColumns();
    protected abstract string BuildCurrentCondition(string alias = "");
    protected abstract string BuildPreviousCondition(string alias = "");
    protected abstract string BuildBaseWhereCondition();

    /// <summary>
    /// Hook called after the shared parameters are filled, so an override can add or overwrite
    /// keys.
    /// </summary>
    protected virtual void AddCustomParameters(Dictionary<string, object> parameters) { }

    /// <summary>
    /// Returns the SQL in a StringBuilder and the values through the out dictionary. The window
    /// bounds come from GscHelpers.GetDateRangesFromPeriodLength.
    /// </summary>
    public StringBuilder Build(Guid siteMappingId, PeriodLength period, bool getClicksAndImpressionsOnly, out Dictionary<string, object> parameters)
    {
        (DateRange previousDateRange, DateRange currentDateRange) = GscHelpers.GetDateRangesFromPeriodLength(period);

        DateTime currentFrom = currentDateRange.FromDate;
        DateTime currentTo = currentDateRange.ToDate;
        DateTime previousFrom = previousDateRange.FromDate;
        DateTime previousTo = previousDateRange.ToDate;

        parameters = new Dictionary<string, object>
        {
            ["siteMappingId"] = siteMappingId,
            ["previousFrom"] = previousFrom,
            ["previousTo"] = previousTo,
            ["currentFrom"] = currentFrom,
            ["currentTo"] = currentTo,
        };

        AddCustomParameters(parameters);

        StringBuilder sb = new();

        sb.AppendLine("WITH Base AS (");
        sb.AppendLine("    SELECT");
        sb.AppendLine("        pk.GscKeywordId,");
        sb.AppendLine("        pk.Clicks,");
        sb.AppendLine("        pk.Impressions,");
        sb.AppendLine("        pk.Position,");
        sb.AppendLine($"        {SelectDateColumns()}");

        sb.AppendLine($"    FROM {TableName} pk");

        // The inner join on k.Id = pk.GscKeywordId drops rows whose keyword id is NULL. Totals are
        // therefore summed from keyword rows only, and only for keywords of the site mapping.
        sb.AppendLine("    JOIN tblDorvatixAiToolsGscKeyword k");
        sb.AppendLine("        ON k.Id = pk.GscKeywordId");
        sb.AppendLine("        AND k.SiteMappingId = @siteMappingId");

        sb.AppendLine("    WHERE");
        sb.AppendLine($"        {BuildBaseWhereCondition()}");
        sb.AppendLine(")");

        sb.AppendLine("SELECT");
        // The conditions are unqualified because they name columns of Base. ELSE 0 keeps rows of
        // the other window out of the sum.
        sb.AppendLine($"""

            SUM(CASE WHEN {BuildCurrentCondition()}
                THEN {nameof(GscKeywordProjected.Clicks)} ELSE 0 END) 
            AS {nameof(GscTotalSummaryProjected.Clicks)},
            """);

        sb.AppendLine($"""

            SUM(CASE WHEN {BuildPreviousCondition()}
                THEN {nameof(GscKeywordProjected.Clicks)} ELSE 0 END) 
            AS {nameof(GscTotalSummaryProjected.PreviousClicks)},
            """);

        sb.AppendLine($"""

            SUM(CASE WHEN {BuildCurrentCondition()}
                THEN {nameof(GscKeywordProjected.Impressions)} ELSE 0 END) 
            AS {nameof(GscTotalSummaryProjected.Impressions)},
            """);

        sb.AppendLine($"""

            SUM(CASE WHEN {BuildPreviousCondition()}
                THEN {nameof(GscKeywordProjected.Impressions)} ELSE 0 END) 
            AS {nameof(GscTotalSummaryProjected.PreviousImpressions)}
            """);

        // The fourth column ends without a comma, so the optional block starts with one. When the
        // block is skipped, the query ends after the impression columns.
        if(!getClicksAndImpressionsOnly)
        {
            sb.AppendLine(",");

            sb.AppendLine($"""

                COUNT(DISTINCT CASE WHEN {BuildCurrentCondition()}
                    THEN {nameof(GscKeywordProjected.GscKeywordId)} END)
                AS {nameof(GscTotalSummaryProjected.Keywords)},
                """);

            sb.AppendLine($"""

                COUNT(DISTINCT CASE WHEN {BuildPreviousCondition()}
                    THEN {nameof(GscKeywordProjected.GscKeywordId)} END)
                AS {nameof(GscTotalSummaryProjected.PreviousKeywords)},
                """);

            // AVG ignores the NULLs from rows outside the window and yields NULL when the window
            // has no rows.
            sb.AppendLine($"""

                AVG(CASE WHEN {BuildCurrentCondition()}
                    THEN {nameof(GscKeywordProjected.Position)} END)
                AS {nameof(GscTotalSummaryProjected.Position)},
                """);

            sb.AppendLine($"""

                AVG(CASE WHEN {BuildPreviousCondition()}
                    THEN {nameof(GscKeywordProjected.Position)} END)
                AS {nameof(GscTotalSummaryProjected.PreviousPosition)}
                """);
        }
        else
        {
            sb.AppendLine();
        }

        sb.AppendLine("FROM Base;");

        return sb;
    }
}
