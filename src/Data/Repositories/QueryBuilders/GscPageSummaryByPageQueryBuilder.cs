/*
 * Builds one parameterised SQL query that returns a single row comparing a search page's clicks,
 * impressions, keyword count and average position between a current and a previous window.
 * Subclasses supply the table, the column expressions and the date predicate, and Build combines
 * them into conditional aggregates so that both windows come from one scan. Rows with a NULL
 * keyword id carry the page totals. Rows with a keyword id are used only for the keyword counts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using GscPageSummaryProjected = Dorvatix.CMS.AiAssistant.Data.Entities.PageStatisticSummaryProjected;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal abstract class GscPageSummaryByPageQueryBuilder
{
    protected abstract string TableName { get; }
    /// <summary>
    /// Must return a boolean SQL expression over the given alias that tests a row against the two
    /// named parameters. It is used both inside CASE WHEN and in the outer WHERE.
    /// </summary>
    protected abstract string BuildDateFilter(string alias, string fromParam, string toParam);
    protected abstract string GetClicksColumn(string alias);
    protected abstract string GetImpressionsColumn(string alias);
    protected abstract string GetPositionColumn(string alias);
    protected abstract string GetKeywordIdColumn(string alias);
    protected abstract string GetPageIdColumn(string alias);
    /// <summary>
    /// Predicate ANDed into the WHERE clause. Null or whitespace adds nothing.
    /// </summary>
    protected abstract string BuildAdditionalWhere();

    public virtual (string Sql, Dictionary<string, object> Parameters) Build(
        Guid siteMappingId,
        Guid gscPageId,
        DateTime currentFrom,
        DateTime currentTo,
        DateTime previousFrom,
        DateTime previousTo)
    {
        // The keys match the @ names the SQL below refers to. A subclass may add more after the
        // base call.
        Dictionary<string, object> parameters = new()
        {
            ["siteMappingId"] = siteMappingId,
            ["gscPageId"] = gscPageId,
            ["currentFrom"] = currentFrom,
            ["currentTo"] = currentTo,
            ["previousFrom"] = previousFrom,
            ["previousTo"] = previousTo
        };

        StringBuilder sb = new();

        sb.AppendLine("SELECT");

        // ELSE 0 stops rows from the other window adding to the sum. If no row survives the WHERE,
        // SUM still yields NULL.
        sb.AppendLine($"""

        SUM(CASE WHEN {BuildDateFilter("pk", "currentFrom", "currentTo")} AND {GetKeywordIdColumn("pk")} IS NULL
            THEN {GetClicksColumn("pk")} ELSE 0 END) AS {nameof(GscPageSummaryProjected.Clicks)},
        """);

        sb.AppendLine($"""

        SUM(CASE WHEN {BuildDateFilter("pk", "previousFrom", "previousTo")} AND {GetKeywordIdColumn("pk")} IS NULL
            THEN {GetClicksColumn("pk")} ELSE 0 END) AS {nameof(GscPageSummaryProjected.PreviousClicks)},
        """);

        sb.AppendLine($"""

        SUM(CASE WHEN {BuildDateFilter("pk", "currentFrom", "currentTo")} AND {GetKeywordIdColumn("pk")} IS NULL
            THEN {GetImpressionsColumn("pk")} ELSE 0 END) AS {nameof(GscPageSummaryProjected.Impressions)},
        """);

        sb.AppendLine($"""

        SUM(CASE WHEN {BuildDateFilter("pk", "previousFrom", "previousTo")} AND {GetKeywordIdColumn("pk")} IS NULL
            THEN {GetImpressionsColumn("pk")} ELSE 0 END) AS {nameof(GscPageSummaryProjected.PreviousImpressions)},
        """);

        // With no ELSE, non-matching rows give NULL, which COUNT(DISTINCT) skips. Each keyword
        // counts once per window, however many rows it has.
        sb.AppendLine($"""

        COUNT(DISTINCT CASE WHEN {BuildDateFilter("pk", "currentFrom", "currentTo")} AND {GetKeywordIdColumn("pk")} IS NOT NULL
            THEN {GetKeywordIdColumn("pk")} END) AS {nameof(GscPageSummaryProjected.Keywords)},
        """);

        sb.AppendLine($"""

        COUNT(DISTINCT CASE WHEN {BuildDateFilter("pk", "previousFrom", "previousTo")} AND {GetKeywordIdColumn("pk")} IS NOT NULL
            THEN {GetKeywordIdColumn("pk")} END) AS {nameof(GscPageSummaryProjected.PreviousKeywords)},
        """);

        // AVG is taken in DECIMAL(18,4) whatever the column type. Rows outside the window give
        // NULL and are ignored, so the result is NULL when none match.
        sb.AppendLine($"""

        AVG(CASE WHEN {BuildDateFilter("pk", "currentFrom", "currentTo")} AND {GetKeywordIdColumn("pk")} IS NULL
            THEN CAST({GetPositionColumn("pk")} AS DECIMAL(18,4)) END)
        AS {nameof(GscPageSummaryProjected.Position)},
        """);

        sb.AppendLine($"""

        AVG(CASE WHEN {BuildDateFilter("pk", "previousFrom", "previousTo")} AND {GetKeywordIdColumn("pk")} IS NULL
            THEN CAST({GetPositionColumn("pk")} AS DECIMAL(18,4)) END)
        AS {nameof(GscPageSummaryProjected.PreviousPosition)}
        """);

        sb.AppendLine($"FROM {TableName} pk");

        // The join drops every row unless its page belongs to the given site mapping.
        sb.AppendLine($"""

        INNER JOIN tblDorvatixAiToolsGscPage p
            ON p.{nameof(GscPage.Id)} = {GetPageIdColumn("pk")}
           AND p.{nameof(GscPage.SiteMappingId)} = @{nameof(siteMappingId)}
        """);

        sb.AppendLine("WHERE");
        sb.AppendLine($"    {GetPageIdColumn("pk")} = @{nameof(gscPageId)}");

        string? extra = BuildAdditionalWhere();

        if(!string.IsNullOrWhiteSpace(extra))
        {
            sb.AppendLine($"    AND {extra}");
        }

        // The range runs from previousFrom to currentTo so that one range covers both windows. For
        // example, previous days 1–28 and current days 29–59 give one filter over days 1–59.
        sb.AppendLine($"""

        AND {BuildDateFilter("pk", "previousFrom", "currentTo")};
        """);

        return (sb.ToString(), parameters);
    }
}
