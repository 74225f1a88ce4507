/*
 * Builds one SQL Server query that totals clicks, impressions and an impression-weighted position
 * per keyword for a current and a previous date range, and a second query that counts and totals
 * the same filtered rows. Build chains three CTEs: Base marks each row as current and/or previous,
 * Aggregation sums per keyword using those flags, and Final adds CTR. The outer select adds the
 * differences and a WHERE clause shared by both queries. Subclasses supply the table, the date
 * columns and the range tests, written against the @currentFrom, @currentTo, @previousFrom and
 * @previousTo parameters that Build always fills.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal abstract class GscKeywordAggregationQueryBuilder
{
    /// <summary>
    /// Only these names can reach the ORDER BY text, because the requested sort value is matched
    /// against this list first.
    /// </summary>
    private static readonly string[] SortableColumns =
    [
        "Keyword",
        "ClicksTotal",
        "ImpressionsTotal",
        "CtrTotal",
        "PositionTotal",
        "PreviousClicks",
        "PreviousImpressions",
        "PreviousCtr",
        "PreviousPosition",
        "ClicksDifference",
        "ImpressionsDifference",
        "CtrDifference",
        "PositionDifference"
    ];
    
    private const string BaseCteName = "Base";
    private const string AggregationCteName = "Aggregation";
    private const string FinalCteName = "Final";

    /// <summary>
    /// These members return SQL fragments that Build places in the Base CTE, so they may only use
    /// parameters that Build or AddCustomParameters supply.
    /// </summary>
    protected abstract string TableName { get; }
    protected abstract string SelectDateColumns();
    protected abstract string BuildIsCurrentCondition();
    protected abstract string BuildIsPreviousCondition();
    protected abstract string BuildBaseWhereCondition();

    protected virtual void AddCustomParameters(Dictionary<string, object> parameters)
    {
    }

    /// <summary>
    /// Returns the data query without ORDER BY, the ORDER BY clause on its own, the parameter map
    /// and the count query. Both queries use the same WHERE, so the count and totals match the rows
    /// the data query returns.
    /// </summary>
    public (StringBuilder QueryBuilder, string SortColumn, Dictionary<string, object> Parameters, string CountSql)
        Build(
            DateRange currentRange,
            DateRange previousRange,
            Guid siteMappingId,
            string? searchText,
            string? sortBy,
            bool sortDesc,
            bool skipNullPositionDifference,
            Guid? gscPageId,
            bool exactSearchText = false,
            GscAggregateQueryOptions? options = null)
    {
        sortBy = GscHelpers.ProcessSortBy(sortBy);
        
        // Ranges in options take precedence over the arguments. When CompareToPrevious is false,
        // the previous range becomes the current one, so the previous columns repeat the current
        // totals. When options is null, null == false evaluates to false, so the previousRange
        // argument is kept.
        currentRange = options?.CurrentRange ?? currentRange;
        previousRange = options?.CompareToPrevious == false ? currentRange : options?.PreviousRange ?? previousRange;
        DateTime previousFrom = previousRange.FromDate;
        DateTime previousTo = previousRange.ToDate;
        DateTime currentFrom = currentRange.FromDate;
        DateTime currentTo = currentRange.ToDate;

        string baseCte = BuildBaseCte(siteMappingId, gscPageId, options);

        CteQueryBuilder cteBuilder = new();
        _ = cteBuilder.Add(BaseCteName, baseCte);

        // Grouping by keyword adds up the rows of every page. Position is weighted by impressions:
        // a row at position 2 with 100 impressions and a row at position 10 with 300 give (200 +
        // 3000) / 400 = 8. NULLIF turns a zero impression sum into NULL, so a range with no
        // impressions yields a NULL position instead of a divide-by-zero error.
        string aggregationCte = $@"
        SELECT
            GscKeywordId,
            Keyword,

            SUM(CASE WHEN IsCurrent = 1 THEN Clicks ELSE 0 END) AS ClicksTotal,
            SUM(CASE WHEN IsCurrent = 1 THEN Impressions ELSE 0 END) AS ImpressionsTotal,

            SUM(CASE WHEN IsPrevious = 1 THEN Clicks ELSE 0 END) AS PreviousClicks,
            SUM(CASE WHEN IsPrevious = 1 THEN Impressions ELSE 0 END) AS PreviousImpressions,

            CAST(MAX(CASE WHEN IsCurrent = 1 THEN 1 ELSE 0 END) AS bit) AS HasCurrentData,

            SUM(CASE WHEN IsCurrent = 1 THEN Position * Impressions ELSE 0 END)
            / NULLIF(SUM(CASE WHEN IsCurrent = 1 THEN Impressions ELSE 0 END), 0)
            AS PositionTotal,

            SUM(CASE WHEN IsPrevious = 1 THEN Position * Impressions ELSE 0 END)
            / NULLIF(SUM(CASE WHEN IsPrevious = 1 THEN Impressions ELSE 0 END), 0)
            AS PreviousPosition

        FROM {BaseCteName}
        GROUP BY GscKeywordId, Keyword
        ";

        _ = cteBuilder.Add(AggregationCteName, aggregationCte);

        // CTR comes from the summed clicks and impressions rather than from per-row values, and
        // its aliases are used by the outer select and the WHERE filters.
        string finalCte = $@"
        SELECT
            a.*,

            {SqlMetrics.Ctr("a.ClicksTotal", "a.ImpressionsTotal")} AS CtrTotal,
            {SqlMetrics.Ctr("a.PreviousClicks", "a.PreviousImpressions")} AS PreviousCtr

        FROM {AggregationCteName} a
        ";

        _ = cteBuilder.Add(FinalCteName, finalCte);

        // Built once and appended to both the data query and the count query, so both filter the
        // same way.
        string whereSql = BuildFinalWhereSql(skipNullPositionDifference, searchText, exactSearchText, options);

        StringBuilder queryBuilder = new();
        _ = queryBuilder.AppendLine($"SELECT *,");
        _ = queryBuilder.AppendLine($"{SqlMetrics.Diff("ClicksTotal", "PreviousClicks")} AS ClicksDifference,");
        _ = queryBuilder.AppendLine($"{SqlMetrics.Diff("ImpressionsTotal", "PreviousImpressions")} AS ImpressionsDifference,");
        // Position uses ReverseDiff while the other metrics use Diff, because a lower position
        // number ranks higher.
        _ = queryBuilder.AppendLine($"{SqlMetrics.ReverseDiff("PositionTotal", "PreviousPosition")} AS PositionDifference,");
        _ = queryBuilder.AppendLine($"{SqlMetrics.Diff("CtrTotal", "PreviousCtr")} AS CtrDifference");
        _ = queryBuilder.AppendLine($"FROM {FinalCteName}");
        _ = queryBuilder.AppendLine($"{whereSql}");

        // A separate builder holds the same three CTEs, so the count query can be rendered
        // independently of the data query.
        CteQueryBuilder countCteBuilder = new();
        _ = countCteBuilder.Add(BaseCteName, baseCte);
        _ = countCteBuilder.Add(AggregationCteName, aggregationCte);
        _ = countCteBuilder.Add(FinalCteName, finalCte);

        // COALESCE returns 0 instead of NULL for the totals when no keyword passes the filters.
        string countSql = $@"
        SELECT
            COUNT(1) AS MatchingGroups,
            COALESCE(SUM(ClicksTotal), 0) AS FilteredClicksTotal,
            COALESCE(SUM(ImpressionsTotal), 0) AS FilteredImpressionsTotal,
            COALESCE(SUM(PreviousClicks), 0) AS FilteredPreviousClicksTotal,
            COALESCE(SUM(PreviousImpressions), 0) AS FilteredPreviousImpressionsTotal
        FROM {FinalCteName}
        {whereSql}
        ";

        Dictionary<string, object> parameters = new()
        {
            ["siteMappingId"] = siteMappingId,
            ["currentFrom"] = currentFrom,
            ["currentTo"] = currentTo,
            ["previousFrom"] = previousFrom,
            ["previousTo"] = previousTo
        };

        if (gscPageId.HasValue)
            parameters["gscPageId"] = gscPageId;

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            // An exact search passes the text unchanged for an = comparison. A literal search
            // escapes LIKE wildcards and relies on the ESCAPE clause that BuildFinalWhereSql adds;
            // otherwise % or _ typed by the caller still act as wildcards. Both LIKE forms wrap
            // the text in % for a contains match.
            string search = exactSearchText
                ? searchText
                : options?.LiteralSearch == true
                    ? $"%{GscAggregateQueryFilters.EscapeLike(searchText!)}%"
                    : $"%{searchText}%";
            parameters["searchText"] = search;
        }

        GscAggregateQueryFilters.AddParameters(parameters, options, 1m);
        // Follows the same literal/escape rule as the search text and has to stay paired with the
        // ESCAPE clause that BuildBaseCte adds.
        if (!string.IsNullOrWhiteSpace(options?.PageUrlContains))
            parameters["PageUrlContains"] = options.LiteralSearch
                ? $"%{GscAggregateQueryFilters.EscapeLike(options.PageUrlContains)}%"
                : $"%{options.PageUrlContains}%";
        // Called last, so a subclass key replaces any key of the same name set above.
        AddCustomParameters(parameters);

        // When Resolve returns null, rows are sorted by current impressions. For any column other
        // than Keyword, Keyword is added as a tiebreak so rows with equal values come back in a
        // stable order.
        string sortColumn = SqlSortColumn.Resolve(sortBy, SortableColumns) ?? "ImpressionsTotal";
        string order = sortDesc ? "DESC" : "ASC";
        string sortColumnSql = sortColumn == "Keyword"
            ? $"ORDER BY {sortColumn} {order}"
            : $"ORDER BY {sortColumn} {order}, Keyword ASC";

        // The caller gets a StringBuilder so that more SQL, such as the returned sort clause, can
        // be appended.
        StringBuilder finalBuilder = new(cteBuilder.Build(queryBuilder.ToString()));
        string baseQueryForCount = countCteBuilder.Build(countSql);

        return (finalBuilder, sortColumnSql, parameters, baseQueryForCount);
    }
    
    /// <summary>
    /// The extra conditions are appended to the end of the text, which works only because WHERE is
    /// the last clause of the base select.
    /// </summary>
    private string BuildBaseCte(Guid siteMappingId, Guid? gscPageId, GscAggregateQueryOptions? options)
    {
        // The join to the keyword table limits rows to the site mapping. When the two ranges
        // overlap, a row can be both current and previous and then counts toward both sums.
        string baseCte = $@"
        SELECT
            pk.GscKeywordId,
            k.Keyword,
            pk.Clicks,
            pk.Impressions,
            pk.Position,
            {SelectDateColumns()},

            CASE WHEN {BuildIsCurrentCondition()} THEN 1 ELSE 0 END AS IsCurrent,
            CASE WHEN {BuildIsPreviousCondition()} THEN 1 ELSE 0 END AS IsPrevious

        FROM {TableName} pk
        INNER JOIN tblDorvatixAiToolsGscKeyword k
            ON k.Id = pk.GscKeywordId

        WHERE k.SiteMappingId = @siteMappingId
          AND {BuildBaseWhereCondition()}
        ";

        if (gscPageId.HasValue)
            baseCte += " AND pk.GscPageId = @gscPageId";
        // EXISTS keeps each keyword row once however many pages match, so the page filter never
        // multiplies the sums.
        if (!string.IsNullOrWhiteSpace(options?.PageUrlContains))
        {
            string escapeClause = options.LiteralSearch ? " ESCAPE '\\'" : string.Empty;
            baseCte += $@" AND EXISTS (
                SELECT 1 FROM tblDorvatixAiToolsGscPage pageFilter
                WHERE pageFilter.Id = pk.GscPageId
                  AND pageFilter.Url LIKE @PageUrlContains{escapeClause}
            )";
        }

        return baseCte;
    }
    
    /// <summary>
    /// Each condition uses aliases from the Final CTE or the outer select, so it can follow FROM
    /// Final in both queries. With no conditions this returns an empty string and the queries are
    /// unfiltered.
    /// </summary>
    private static string BuildFinalWhereSql(bool skipNullPositionDifference, string? searchText, bool exactSearchText, GscAggregateQueryOptions? options)
    {
        List<string> conditions = [];

        // Requiring both positions keeps only keywords that have impressions in each range, so the
        // position difference can be computed.
        if (skipNullPositionDifference)
        {
            conditions.Add("PositionTotal IS NOT NULL");
            conditions.Add("PreviousPosition IS NOT NULL");
        }

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            string op = GetSearchOperator(exactSearchText);
            // ESCAPE is added only for a non-exact literal search, matching the escaped parameter
            // that Build creates.
            string escapeClause = !exactSearchText && options?.LiteralSearch == true ? " ESCAPE '\\'" : string.Empty;
            conditions.Add($"Keyword {op} @searchText{escapeClause}");
        }

        if (options is not null)
        {
            const string clicksAlias = "ClicksTotal";
            const string impressionsAlias = "ImpressionsTotal";
            // Multiplying by 1.0 avoids integer division, and NULLIF gives NULL for keywords with
            // zero impressions.
            GscAggregateQueryFilters.AddWhere(conditions, options, clicksAlias, impressionsAlias, $"({clicksAlias} * 1.0 / NULLIF({impressionsAlias}, 0))");
        }

        return conditions.Count > 0
            ? "WHERE " + string.Join(" AND ", conditions)
            : string.Empty;
    }

    private static string GetSearchOperator(bool exactSearchText) => exactSearchText
        ? "="
        : "LIKE";
}
