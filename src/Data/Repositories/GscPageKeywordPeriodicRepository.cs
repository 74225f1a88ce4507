/*
 * Reads, deletes and summarises per-period search metrics for keyword and page pairs. Every query
 * is limited to one site mapping, through a join to the page table or the keyword table. Simple
 * reads and deletes build their SQL here with a StringBuilder and a dictionary of named
 * parameters. Summaries, counts and aggregates get their SQL and parameters from query-builder
 * classes and run them through the base class's projection and pagination helpers. The two paged
 * aggregate methods copy the filtered totals from the pagination summary onto the first returned
 * row.
 */
using System.Text;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;
using Dorvatix.CMS.AiAssistant.Data.Tvp;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

/// <summary>
/// Repository for the periodic page-keyword table; the base Repository supplies the execution
/// helpers used below.
/// </summary>
internal class GscPageKeywordPeriodicRepository : Repository<GscPageKeywordPeriodic>, IGscPageKeywordPeriodicRepository
{
    public GscPageKeywordPeriodicRepository(IDbExecutor dbExecutor)
        : base(dbExecutor)
    {
    }

    /// <summary>
    /// Interpolated straight into every SQL string below, so a change here must match the real
    /// table name.
    /// </summary>
    public override string TableName => "tblDorvatixAiToolsGscPageKeywordPeriodic";

    /// <summary>
    /// Returns rows whose whole period lies inside [startDate, endDate]: StartDate must be on or
    /// after the start and EndDate on or before the end. For example, a weekly row for 1–7 is
    /// excluded when the range is 1–5.
    /// </summary>
    public async Task<List<GscPageKeywordPeriodic>> GetManyAsync(Guid siteMappingId, DateTime startDate, DateTime endDate, GscPeriodType? periodType, CancellationToken cancellationToken = default)
    {
        var parameters = new
        {
            siteMappingId,
            startDate,
            endDate,
        }.ToDictionary();

        var sbQuery = new StringBuilder();
        sbQuery.AppendLine($"SELECT pk.* FROM {TableName} pk ");
        sbQuery.AppendLine("JOIN tblDorvatixAiToolsGscPage p ");
        sbQuery.AppendLine("ON pk.GscPageId = p.Id ");
        sbQuery.AppendLine("WHERE ");
        sbQuery.AppendLine("p.SiteMappingId = @siteMappingId ");
        sbQuery.AppendLine("AND pk.StartDate >= @startDate ");
        sbQuery.AppendLine("AND pk.EndDate <= @endDate ");

        // The period filter and its parameter are added together, so the parameter only exists
        // when the SQL refers to it. The enum is sent as its integer value.
        if (periodType.HasValue)
        {
            sbQuery.AppendLine("AND pk.PeriodType = @periodType ");
            parameters.Add("periodType", (int)periodType);
        }

        return await ProjectManyAsync<GscPageKeywordPeriodic>(sbQuery.ToString(), parameters, cancellationToken);
    }

    /// <summary>
    /// Matches any of several ranges. Each range needs an exact StartDate match and an EndDate no
    /// later than the range end. An empty list returns at once, because the query would otherwise
    /// contain an empty "AND ()" group, which is invalid SQL.
    /// </summary>
    public async Task<List<GscPageKeywordPeriodic>> GetManyAsync(Guid siteMappingId, List<DateRange> dateRanges, GscPeriodType? periodType, CancellationToken cancellationToken = default)
    {
        if (dateRanges.Count == 0)
        {
            return [];
        }

        var parameters = new { siteMappingId }.ToDictionary();

        var sbQuery = new StringBuilder();
        sbQuery.AppendLine($"SELECT pk.* FROM {TableName} pk ");
        sbQuery.AppendLine("JOIN tblDorvatixAiToolsGscPage p ");
        sbQuery.AppendLine("ON pk.GscPageId = p.Id ");
        sbQuery.AppendLine("WHERE p.SiteMappingId = @siteMappingId ");
        sbQuery.AppendLine("AND (");

        for (int i = 0; i < dateRanges.Count; i++)
        {
            // Each range gets numbered parameters, so range 0 uses @start_0 and @end_0, range 1
            // uses @start_1 and @end_1, and so on.
            var startParam = $"@start_{i}";
            var endParam = $"@end_{i}";

            // The dictionary keys drop the leading '@', as the other dictionaries in this class
            // do, while the SQL text keeps it. For example, key "start_0" binds "@start_0".
            parameters[startParam.Substring(1)] = dateRanges[i].FromDate;
            parameters[endParam.Substring(1)] = dateRanges[i].ToDate;

            sbQuery.Append($"(pk.{nameof(GscPageKeywordPeriodic.StartDate)} = {startParam} ");
            sbQuery.Append($"AND pk.{nameof(GscPageKeywordPeriodic.EndDate)} <= {endParam})");

            // The separator goes only between groups. Two ranges give "(...) OR (...)" with no
            // trailing OR.
            if (i < dateRanges.Count - 1)
            {
                sbQuery.AppendLine(" OR ");
            }
        }

        // The closing parenthesis keeps the ORed ranges in one group. Without it, the site filter
        // and the period filter would bind only to the first or last alternative under SQL's
        // AND/OR precedence.
        sbQuery.AppendLine(")"); // Close the OR group

        if (periodType.HasValue)
        {
            sbQuery.AppendLine("AND pk.PeriodType = @periodType ");
            parameters["periodType"] = (int)periodType;
        }

        return await ProjectManyAsync<GscPageKeywordPeriodic>(sbQuery.ToString(), parameters, cancellationToken);
    }

    /// <summary>
    /// Deletes the site's rows, optionally narrowed by period type and by date bounds. With no
    /// dates given, every row for the site (and period type) is removed. Returns true when at least
    /// one row was deleted.
    /// </summary>
    public async Task<bool> DeleteManyAsync(Guid siteMappingId, DateTime? beforeDate, DateTime? afterDate, GscPeriodType? periodType, CancellationToken cancellationToken = default)
    {
        var parameters = new { siteMappingId }.ToDictionary();

        var sbQuery = new StringBuilder();
        sbQuery.AppendLine($"DELETE pk FROM {TableName} AS pk");
        sbQuery.AppendLine("JOIN tblDorvatixAiToolsGscPage AS p ");
        sbQuery.AppendLine("ON pk.GscPageId = p.Id ");
        sbQuery.AppendLine("WHERE ");
        sbQuery.AppendLine("p.SiteMappingId = @siteMappingId ");

        if (periodType.HasValue)
        {
            sbQuery.AppendLine("AND pk.PeriodType = @periodType ");
            parameters["periodType"] = (int)periodType;
        }

        // With both dates, rows ending before beforeDate or starting after afterDate are deleted,
        // and rows overlapping the window are kept. For example, with beforeDate 1 Jan and
        // afterDate 31 Mar, a row for 25–31 Dec and a row for 1–7 Apr are removed, and 1–7 Feb
        // stays. Both conditions are strict, so a row ending exactly on beforeDate survives.
        if (beforeDate.HasValue || afterDate.HasValue)
        {
            var beforeCondition = beforeDate.HasValue ? $"pk.{nameof(GscPageKeywordPeriodic.EndDate)} < @beforeDate" : null;
            var afterCondition = afterDate.HasValue ? $"pk.{nameof(GscPageKeywordPeriodic.StartDate)} > @afterDate" : null;

            if (beforeDate.HasValue && afterDate.HasValue)
            {
                // The parentheses keep the OR from escaping the site and period-type conditions.
                sbQuery.AppendLine($"AND ({beforeCondition} OR {afterCondition})");
            }
            else
            {
                // Only one of the two conditions is non-null on this branch, so the coalesce picks
                // the one that was built.
                sbQuery.AppendLine($"AND {beforeCondition ?? afterCondition}");
            }

            if (beforeDate.HasValue)
            {
                parameters["beforeDate"] = beforeDate;
            }

            if (afterDate.HasValue)
            {
                parameters["afterDate"] = afterDate;
            }
        }

        // Affected-row count from the delete; zero matching rows gives false, not an error.
        var result = await ExecuteNonQueryAsync(sbQuery.ToString(), RepositoryBase.BuildDbParameters(parameters), cancellationToken);
        return result > 0;
    }

    /// <summary>
    /// One summary row for the site over the given period length. When the query yields no row, an
    /// empty summary object is returned instead of null.
    /// </summary>
    public async Task<SearchMetricsSummaryProjected> GetSearchMetricsSummaryAsync(
        Guid siteMappingId, PeriodLength periodLength, GscPeriodType periodType, CancellationToken cancellationToken = default)
    {
        var qb = new SearchMetricsSummaryQueryBuilderPeriodic(periodType);
        var sql = qb.Build(siteMappingId, periodLength, false, out Dictionary<string, object> parameters);

        return await ProjectOneAsync<SearchMetricsSummaryProjected>(sql.ToString(), parameters, cancellationToken) ?? new SearchMetricsSummaryProjected();
    }

    /// <summary>
    /// Passes gscPageId through unchanged, so a null page id reaches the count builder as is.
    /// </summary>
    public async Task<List<PeriodicKeywordCountProjected>> CountKeywordsAsync(
        Guid siteMappingId,
        Guid? gscPageId,
        DateTime fromDate,
        DateTime toDate,
        GscPeriodType periodType,
        CancellationToken cancellationToken = default)
    {
        var qb = new GscKeywordCountQueryBuilderPeriodic();
        var (sql, parameters) = qb.Build(siteMappingId, fromDate, toDate, periodType, gscPageId);

        return await ProjectManyAsync<PeriodicKeywordCountProjected>(sql, parameters, cancellationToken);
    }

    /// <summary>
    /// Conditional aggregation in a single scan. The WHERE clause takes rows from previousFrom to
    /// currentTo, and each AVG only sees rows inside its own window, because the CASE yields NULL
    /// otherwise and AVG ignores NULLs. A keyword with rows only in the current window therefore
    /// gets a NULL PreviousAvgPosition. Rows falling between the two windows pass the WHERE clause
    /// but add to neither average.
    /// </summary>
    public async Task<List<KeywordCurrentPreviousProjected>> GetKeywordPositionsCurrentPreviousAsync(
        Guid siteMappingId,
        DateTime currentFrom, DateTime currentTo,
        DateTime previousFrom, DateTime previousTo,
        CancellationToken cancellationToken = default)
    {
        var parameters = new
        {
            siteMappingId,
            currentFrom,
            currentTo,
            previousFrom,
            previousTo
        }.ToDictionary();

        var sbQuery = new StringBuilder();

        sbQuery.AppendLine("SELECT");
        sbQuery.AppendLine($"    pk.{nameof(GscPageKeywordPeriodic.GscKeywordId)},");
        // Positions are cast to DECIMAL(18,4) before averaging, so the result is a decimal average
        // with four places whatever the column's own type.
        sbQuery.AppendLine(@$"
    AVG(CASE 
        WHEN pk.[StartDate] >= @currentFrom AND pk.[EndDate] <= @currentTo 
        THEN CAST(pk.{nameof(GscPageKeywordPeriodic.Position)} AS DECIMAL(18,4))
    END) AS CurrentAvgPosition,");
        sbQuery.AppendLine(@$"
    AVG(CASE 
        WHEN pk.[StartDate] >= @previousFrom AND pk.[EndDate] <= @previousTo 
        THEN CAST(pk.{nameof(GscPageKeywordPeriodic.Position)} AS DECIMAL(18,4))
    END) AS PreviousAvgPosition");
        sbQuery.AppendLine($"FROM {TableName} pk");
        sbQuery.AppendLine("JOIN tblDorvatixAiToolsGscKeyword k");
        sbQuery.AppendLine("    ON k.Id = pk.GscKeywordId");
        // The site filter sits in the keyword join, so rows whose keyword belongs to another site
        // mapping drop out.
        sbQuery.AppendLine("   AND k.SiteMappingId = @siteMappingId");
        sbQuery.AppendLine("WHERE");
        sbQuery.AppendLine("    pk.[StartDate] >= @previousFrom AND pk.[EndDate] <= @currentTo");
        sbQuery.AppendLine("GROUP BY");
        sbQuery.AppendLine("    pk.GscKeywordId");

        return await ProjectManyAsync<KeywordCurrentPreviousProjected>(sbQuery.ToString(), parameters, cancellationToken);
    }

    /// <summary>
    /// Averages positions per keyword for each requested range, in one query. The ranges are
    /// supplied as an inline VALUES table in a CTE named Ranges. A row lying inside several
    /// overlapping ranges counts toward each of them. An empty list returns at once, because VALUES
    /// needs at least one row.
    /// </summary>
    public async Task<List<KeywordPositionRangeProjected>> GetKeywordPositionsByRangesAsync(
        Guid siteMappingId,
        List<DateRange> ranges,
        CancellationToken cancellationToken = default)
    {
        if (ranges.Count == 0)
        {
            return [];
        }

        var parameters = new
        {
            siteMappingId
        }.ToDictionary();

        var values = new StringBuilder();
        var fromDatePrefix = nameof(DateRange.FromDate);
        var toDatePrefix = nameof(DateRange.ToDate);

        // The extremes are seeds, so the first range always replaces both and later ranges can
        // only widen the span.
        var minFrom = DateTime.MaxValue;
        var maxTo = DateTime.MinValue;

        for (int i = 0; i < ranges.Count; i++)
        {
            // Two ranges produce "(@FromDate0, @ToDate0)," and "(@FromDate1, @ToDate1)" on
            // separate lines. The last tuple gets a plain line break instead of a comma.
            var fromName = $"@{fromDatePrefix}{i}";
            var toName = $"@{toDatePrefix}{i}";
            values.Append($"({fromName}, {toName})");

            if (i < ranges.Count - 1)
            {
                values.AppendLine(",");
            }
            else
            {
                values.AppendLine();
            }

            var from = ranges[i].FromDate;
            var to = ranges[i].ToDate;

            parameters[fromName] = from;
            parameters[toName] = to;

            if (from < minFrom)
            {
                minFrom = from;
            }

            if (to > maxTo)
            {
                maxTo = to;
            }
        }

        // The overall span, for example 1 Jan to 31 Mar for ranges January and March, bounds the
        // scan in the WHERE clause. Rows outside it could not join any range anyway, so results
        // are unchanged.
        parameters["minDate"] = minFrom;
        parameters["maxDate"] = maxTo;

        // Registers the Ranges CTE. Build then combines it with the main SELECT text that follows,
        // so the SELECT can refer to Ranges by name.
        var queryWithWith = new CteQueryBuilder();
        queryWithWith.Add("Ranges", @$"SELECT v.{fromDatePrefix}, v.{toDatePrefix}
FROM (VALUES
{values}
) v({fromDatePrefix}, {toDatePrefix})");

        var sbQuery = new StringBuilder();
        sbQuery.AppendLine("SELECT");
        sbQuery.AppendLine("    r.FromDate,");
        sbQuery.AppendLine("    r.ToDate,");
        sbQuery.AppendLine($"    pk.{nameof(GscPageKeywordPeriodic.GscKeywordId)},");
        sbQuery.AppendLine($"    AVG(CAST(pk.{nameof(GscPageKeywordPeriodic.Position)} AS DECIMAL(18,4))) AS AvgPosition");
        sbQuery.AppendLine("FROM Ranges r");
        sbQuery.AppendLine($"JOIN {TableName} pk");
        // Containment join: a row belongs to a range only if its whole period lies inside it.
        sbQuery.AppendLine("    ON pk.[StartDate] >= r.FromDate AND pk.[EndDate] <= r.ToDate");
        sbQuery.AppendLine("JOIN tblDorvatixAiToolsGscKeyword k");
        sbQuery.AppendLine("    ON k.Id = pk.GscKeywordId");
        sbQuery.AppendLine("   AND k.SiteMappingId = @siteMappingId");
        sbQuery.AppendLine("WHERE");
        sbQuery.AppendLine("    pk.[StartDate] >= @minDate AND pk.[EndDate] <= @maxDate");
        sbQuery.AppendLine("GROUP BY");
        sbQuery.AppendLine("    r.FromDate,");
        sbQuery.AppendLine("    r.ToDate,");
        sbQuery.AppendLine($"    pk.{nameof(GscPageKeywordPeriodic.GscKeywordId)}");

        var query = queryWithWith.Build(sbQuery.ToString());

        return await ProjectManyAsync<KeywordPositionRangeProjected>(query, parameters, cancellationToken);
    }

    /// <summary>
    /// Paged keyword aggregates comparing a current range with a previous range. The builder
    /// returns the data query, a count query, the parameters and an embedded count query.
    /// ProjectedPaginateAsync pages the data and returns a summary whose MatchingGroups serves as
    /// the total count.
    /// </summary>
    public async Task<(List<GscKeywordAggregate> data, PaginationData pagination)> GetKeywordAggregatesAsync(
        DateRange currentRange,
        DateRange previousRange,
        GscPeriodType periodType,
        Guid siteMappingId,
        Guid? gscPageId,
        string? searchText,
        string? sortBy,
        bool sortDesc,
        int page,
        int itemsPerPage,
        bool skipNullPositionDifference,
        CancellationToken cancellationToken = default,
        GscAggregateQueryOptions options = null)
    {
        var qb = new GscKeywordAggregationQueryBuilderPeriodic(periodType);
        var (sbQuery, countQuery, parameters, embeddedCountQuery) = qb.Build(
            currentRange, previousRange, siteMappingId, searchText,
            sortBy, sortDesc, skipNullPositionDifference, gscPageId, false, options);

        var (data, pagination, summary) = await ProjectedPaginateAsync<GscKeywordAggregate, GscAggregateQuerySummary>(
            sbQuery.ToString(), countQuery, embeddedCountQuery, parameters,
            summary => summary.MatchingGroups, page, itemsPerPage, cancellationToken);

        // The filtered totals are placed only on the first row of the page, so callers must read
        // them from data[0]. An empty page carries no totals.
        if (data.Count > 0)
        {
            data[0].FilteredClicksTotal = summary.FilteredClicksTotal;
            data[0].FilteredImpressionsTotal = summary.FilteredImpressionsTotal;
            data[0].FilteredPreviousClicksTotal = summary.FilteredPreviousClicksTotal;
            data[0].FilteredPreviousImpressionsTotal = summary.FilteredPreviousImpressionsTotal;
        }

        return (data, pagination);
    }

    /// <summary>
    /// Aggregate for one keyword on one page. The keyword is passed in the builder's search-text
    /// position, and the count queries it returns are discarded. Unlike the summary methods, the
    /// result of ProjectOneAsync is returned without an empty fallback.
    /// </summary>
    public async Task<GscKeywordAggregate> GetKeywordAggregateByPageAsync(
        DateRange currentRange,
        DateRange previousRange,
        GscPeriodType periodType,
        Guid siteMappingId,
        Guid gscPageId,
        string keyword,
        CancellationToken cancellationToken = default)
    {
        var qb = new GscKeywordAggregationQueryBuilderPeriodic(periodType);
        var (sbQuery, _, parameters, _) = qb.Build(
            currentRange, previousRange, siteMappingId, keyword,
            null, false, false, gscPageId, true);

        return await ProjectOneAsync<GscKeywordAggregate>(sbQuery.ToString(), parameters, cancellationToken);
    }

    /// <summary>
    /// Positions for a set of keywords over a date span. An empty id set returns at once without
    /// touching the database.
    /// </summary>
    public async Task<List<GscKeywordPositionPeriodicProjected>> GetKeywordPositionsAsync(
        Guid siteMappingId, 
        IEnumerable<Guid> gscKeywordIds, 
        DateTime fromDate,
        DateTime toDate,
        GscPeriodType periodType,
        CancellationToken cancellationToken)
    {
        if (!gscKeywordIds.Any())
        {
            return [];
        }

        var qb = new GscKeywordPositionQueryBuilderPeriodic(periodType);
        var (sql, parameters) = qb.Build(siteMappingId, gscKeywordIds, fromDate, toDate);

        return await ProjectManyAsync<GscKeywordPositionPeriodicProjected>(sql, parameters, cancellationToken);
    }

    /// <summary>
    /// The builder returns a StringBuilder, which is turned into text here before projection.
    /// </summary>
    public async Task<List<GscKeywordPositionPeriodicProjected>> GetKeywordPositionsByPageAsync(
        Guid siteMappingId, 
        Guid gscPageId, 
        DateTime fromDate, 
        DateTime toDate, 
        GscPeriodType periodType,
        CancellationToken cancellationToken)
    {
        var qb = new GscKeywordPositionByPageQueryBuilderPeriodic(periodType);
        var (sbQuery, parameters) = qb.Build(siteMappingId, gscPageId, fromDate, toDate);

        return await ProjectManyAsync<GscKeywordPositionPeriodicProjected>(
            sbQuery.ToString(), 
            parameters, 
            cancellationToken);
    }

    /// <summary>
    /// Per-period keyword statistics for the site between currentFrom and currentTo, for the given
    /// period type.
    /// </summary>
    public async Task<List<PeriodicStatisticProjected>> GetKeywordsSummaryByRangeAsync(
        Guid siteMappingId,
        DateTime currentFrom,
        DateTime currentTo,
        GscPeriodType periodType,
        CancellationToken cancellationToken = default)
    {
        var qb = new GscKeywordSummaryByRangeQueryBuilderPeriodic(periodType);
        var (sbQuery, parameters) = qb.Build(siteMappingId, currentFrom, currentTo);

        return await ProjectManyAsync<PeriodicStatisticProjected>(
            sbQuery, 
            parameters, 
            cancellationToken);
    }

    /// <summary>
    /// Paged page aggregates over a period length, with optional search text and sorting. This
    /// builder returns the count text and its alias separately, and they are handed to
    /// ProjectedPaginateAsync in that order.
    /// </summary>
    public async Task<(List<GscPageAggregate> data, PaginationData pagination)> GetPageAggregatesAsync(
        Guid siteMappingId,
        PeriodLength period,
        GscPeriodType periodType,
        string? searchText,
        string sortBy,
        bool sortDesc,
        int page,
        int itemsPerPage,
        bool skipNullPositionDifference,
        CancellationToken cancellationToken = default,
        GscAggregateQueryOptions options = null)
    {
        var qb = new GscPageAggregationQueryBuilderPeriodic(periodType);
        var (sbQuery, parameters, sbCountQuery, countAlias) = qb.Build(
            siteMappingId, period, searchText, sortBy, sortDesc, skipNullPositionDifference, null, options);

        var (data, pagination, summary) = await ProjectedPaginateAsync<GscPageAggregate, GscAggregateQuerySummary>(
            sbQuery.ToString(), countAlias, sbCountQuery.ToString(), parameters,
            summary => summary.MatchingGroups, page, itemsPerPage, cancellationToken);

        // As with keywords, the filtered totals ride on the first row of the page only.
        if (data.Count > 0)
        {
            data[0].FilteredClicksTotal = summary.FilteredClicksTotal;
            data[0].FilteredImpressionsTotal = summary.FilteredImpressionsTotal;
            data[0].FilteredPreviousClicksTotal = summary.FilteredPreviousClicksTotal;
            data[0].FilteredPreviousImpressionsTotal = summary.FilteredPreviousImpressionsTotal;
        }

        return (data, pagination);
    }

    /// <summary>
    /// All pages for a single keyword, without pagination. The builder gets the keyword id in place
    /// of search text and options.
    /// </summary>
    public async Task<List<GscPageAggregate>> GetPageAggregatesByKeywordAsync(
        Guid siteMappingId,
        PeriodLength period,
        GscPeriodType periodType,
        string? sortBy,
        bool sortDesc,
        Guid gscKeywordId,
        CancellationToken cancellationToken = default)
    {
        var qb = new GscPageAggregationQueryBuilderPeriodic(periodType);
        var (sbQuery, parameters, _, orderClause) = qb.Build(
            siteMappingId, period, null, sortBy, sortDesc, false, gscKeywordId, null);

        // The fourth element the builder returns is appended as the ordering clause, because no
        // pagination helper adds it on this path.
        sbQuery.AppendLine(orderClause);

        return await ProjectManyAsync<GscPageAggregate>(sbQuery.ToString(), parameters, cancellationToken);
    }

    /// <summary>
    /// Positions for a set of pages. An empty set returns at once without querying.
    /// </summary>
    public async Task<List<PeriodicPagePositionProjected>> GetPagePositionsAsync(
        Guid siteMappingId, 
        IEnumerable<Guid> gscPageIds, 
        DateTime fromDate,
        DateTime toDate,
        GscPeriodType periodType,
        CancellationToken cancellationToken)
    {
        if (!gscPageIds.Any())
        {
            return [];
        }

        var qb = new GscPagePositionQueryBuilderPeriodic(periodType);
        // The page ids go to SQL as a table-valued parameter instead of one parameter per id, so
        // the parameter count does not grow with the number of pages.
        var tvp = GuidParameterTable.CreateTvpDataTable(gscPageIds);
        var (sbQuery, parameters) = qb.Build(
            siteMappingId, 
            fromDate,
            toDate,
            tvp);

        return await ProjectManyAsync<PeriodicPagePositionProjected>(
            sbQuery.ToString(), 
            parameters, 
            cancellationToken);
    }

    /// <summary>
    /// Current-versus-previous summary for one page. When no row comes back, an empty summary
    /// object is returned instead of null.
    /// </summary>
    public async Task<PageStatisticSummaryProjected> GetPageSummaryByPageAsync(
        Guid siteMappingId, 
        DateTime currentFrom, DateTime currentTo, DateTime previousFrom, DateTime previousTo,
        GscPeriodType periodType,
        Guid gscPageId, 
        CancellationToken cancellationToken)
    {
        var qb = new GscPageSummaryByPageQueryBuilderPeriodic(periodType);
        var (sbQuery, parameters) = qb.Build(
            siteMappingId, 
            gscPageId, 
            currentFrom, currentTo,
            previousFrom, previousTo);
    
        return await ProjectOneAsync<PageStatisticSummaryProjected>(
            sbQuery, 
            parameters, 
            cancellationToken) ?? new PageStatisticSummaryProjected();
    }

    /// <summary>
    /// Per-period statistics for one page between currentFrom and currentTo, for the given period
    /// type.
    /// </summary>
    public async Task<List<PeriodicStatisticProjected>> GetPageMetricsAsync(
        Guid siteMappingId, 
        Guid gscPageId, 
        DateTime currentFrom, DateTime currentTo,
        GscPeriodType periodType,
        CancellationToken cancellationToken = default)
    {
        var qb = new GscPageMetricsQueryBuilderPeriodic(periodType);
        var (sbQuery, parameters) = qb.Build(siteMappingId, gscPageId, currentFrom, currentTo);

        return await ProjectManyAsync<PeriodicStatisticProjected>(
            sbQuery, 
            parameters, 
            cancellationToken);
    }
}
