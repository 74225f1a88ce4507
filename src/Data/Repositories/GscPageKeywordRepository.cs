/*
 * Reads and deletes daily statistics per page and keyword for one site mapping. Every query
 * reaches the site through a join to the page or keyword table's SiteMappingId. Most methods pass
 * their arguments to a query builder, get back SQL text and a parameter dictionary, and run them
 * through the base class's ProjectOneAsync, ProjectManyAsync or ProjectedPaginateAsync. The
 * range-position and current-versus-previous queries are written inline instead. The paged
 * aggregate methods run an inner, a count and an outer query together and copy the filtered totals
 * from the returned summary onto the first item.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Page;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;
using Dorvatix.CMS.AiAssistant.Data.Tvp;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories
{
    /// <summary>
    /// Rows in this table carry no SiteMappingId of their own, so every query below joins
    /// tblDorvatixAiToolsGscPage or tblDorvatixAiToolsGscKeyword to restrict results to one site.
    /// </summary>
    internal class GscPageKeywordRepository : Repository<GscPageKeyword>, IGscPageKeywordRepository
    {
        public GscPageKeywordRepository(IDbExecutor dbExecutor) : base(dbExecutor)
        {
        }

        /// <summary>
        /// The inline SELECT queries below use this name, while DeleteManyAsync spells the same
        /// table name out literally.
        /// </summary>
        public override string TableName => "tblDorvatixAiToolsGscPageKeyword";

        public async Task<List<GscPageKeyword>> GetManyAsync(
            Guid siteMappingId,
            List<DateTime> dates,
            CancellationToken cancellationToken = default)
        {
            // Returns every row for the given days on pages of the site, and a day without rows
            // adds nothing. An empty date list returns early, so no condition is built from an
            // empty list and no query runs.
            if (dates.Count == 0)
            {
                return new List<GscPageKeyword>();
            }

            // BuildSqlWhereIn builds the condition on pk.Date and returns its parameter
            // dictionary. siteMappingId is then added to that same dictionary, so one parameter
            // set serves the whole statement.
            var whereDate = BuildSqlWhereIn("pk.Date", dates, out var parameters);
            parameters["siteMappingId"] = siteMappingId;

            var sb = new StringBuilder();
            sb.AppendLine($"SELECT pk.* FROM {TableName} pk ");
            sb.AppendLine("JOIN tblDorvatixAiToolsGscPage p ");
            sb.AppendLine("ON pk.GscPageId = p.Id ");
            sb.AppendLine("WHERE ");
            sb.AppendLine("p.SiteMappingId = @siteMappingId ");
            sb.AppendLine($"AND {whereDate}");

            return await ProjectManyAsync<GscPageKeyword>(sb.ToString(), parameters, cancellationToken);
        }

        /// <summary>
        /// Deletes rows on the site's pages outside a date window. It returns true only when at
        /// least one row was removed, so zero affected rows gives false. With neither date set,
        /// every row for the site is deleted.
        /// </summary>
        public async Task<bool> DeleteManyAsync(
            Guid siteMappingId,
            DateTime? beforeDate,
            DateTime? afterDate,
            CancellationToken cancellationToken = default)
        {
            var sb = new StringBuilder();
            sb.AppendLine("DELETE pk FROM tblDorvatixAiToolsGscPageKeyword AS pk");
            sb.AppendLine("JOIN tblDorvatixAiToolsGscPage AS p ");
            sb.AppendLine("ON pk.GscPageId = p.Id ");
            sb.AppendLine("WHERE ");
            sb.AppendLine("p.SiteMappingId = @siteMappingId ");

            var parameters = new Dictionary<string, object>
            {
                ["siteMappingId"] = siteMappingId
            };
            
            if (beforeDate is not null || afterDate is not null)
            {
                var beforeDateSqlWhere = beforeDate is not null ? "pk.Date < @beforeDate" : null;
                var afterDateSqlWhere = afterDate is not null ? "pk.Date > @afterDate" : null;

                // Example: beforeDate day 10 and afterDate day 20 give AND (pk.Date < @beforeDate
                // OR pk.Date > @afterDate), which deletes outside the window and keeps days 10
                // through 20 inclusive.
                if (beforeDate is not null && afterDate is not null)
                {
                    // The parentheses keep the OR from binding past the AND on SiteMappingId.
                    // Without them, rows of other sites after afterDate would match too.
                    sb.AppendLine($"AND ({beforeDateSqlWhere} OR {afterDateSqlWhere})");
                }
                else
                {
                    // Only one of the two conditions is non-null in this branch, so the coalesce
                    // picks whichever was set and only that side is trimmed.
                    sb.AppendLine($"AND {beforeDateSqlWhere ?? afterDateSqlWhere}");
                }

                // Each date parameter is added only when its condition was written, so the
                // statement never references a missing name or carries an unused one.
                if (beforeDate is not null)
                {
                    parameters["beforeDate"] = beforeDate;
                }

                if (afterDate is not null)
                {
                    parameters["afterDate"] = afterDate;
                }
            }

            var affectedRows = await ExecuteNonQueryAsync(sb.ToString(), BuildDbParameters(parameters), cancellationToken);

            return affectedRows > 0;
        }

        // -------------------------------------
        // GET SUMMARY METRICS
        // -------------------------------------
        public async Task<SearchMetricsSummaryProjected> GetSearchMetricsSummaryAsync(
            Guid siteMappingId,
            PeriodLength period,
            CancellationToken cancellationToken = default)
        {
            var qb = new SearchMetricsSummaryQueryBuilderDaily();
            var sql = qb.Build(
                siteMappingId: siteMappingId,
                period: period,
                getClicksAndImpressionsOnly: false,
                parameters: out var parameters
            );

            var result = await ProjectOneAsync<SearchMetricsSummaryProjected>(sql.ToString(), parameters, cancellationToken);

            // A missing result row is replaced by an empty summary, so callers never receive null.
            return result ?? new SearchMetricsSummaryProjected();
        }

        // -------------------------------------
        // COUNT KEYWORDS PER RANGE
        // -------------------------------------
        public async Task<List<KeywordCountProjected>> CountKeywordsAsync(
            Guid siteMappingId,
            Guid? gscPageId,
            List<DateRange> ranges,
            CancellationToken cancellationToken = default)
        {
            // The range, page and counting logic lives entirely in
            // GscKeywordRangeCountQueryBuilder, and this method runs its SQL unchanged. A null
            // gscPageId is passed through as given.
            var queryBuilder = new GscKeywordRangeCountQueryBuilder();

            var (sql, parameters) = queryBuilder.Build(
                siteMappingId,
                gscPageId,
                ranges);

            return await ProjectManyAsync<KeywordCountProjected>(sql, parameters, cancellationToken);
        }


        // -------------------------------------
        // POSITION DIFF COMPARISON
        // -------------------------------------
        public async Task<List<KeywordPositionRangeProjected>> GetKeywordPositionsByRangesAsync(
            Guid siteMappingId,
            List<DateRange> ranges,
            CancellationToken cancellationToken = default)
        {
            // Averages the position of every keyword of the site within each requested range,
            // giving one row per range and keyword. An empty range list would leave the VALUES
            // list below empty, so it returns early.
            if (ranges.Count == 0)
            {
                return new List<KeywordPositionRangeProjected>();
            }

            var parameters = new Dictionary<string, object>
            {
                ["siteMappingId"] = siteMappingId
            };

            var rangesSql = new StringBuilder();
            // The bounds start at opposite extremes so the first range always replaces them. After
            // the loop they hold the earliest FromDate and the latest ToDate.
            var minDate = DateTime.MaxValue;
            var maxDate = DateTime.MinValue;

            for (int i = 0; i < ranges.Count; i++)
            {
                // Each range gets its own numbered pair of parameters. The VALUES list therefore
                // holds only parameter names, and no date is written into the SQL text.
                var fromDateParameterName = $"@FromDate{i}";
                var toDateParameterName = $"@ToDate{i}";

                rangesSql.Append($"({fromDateParameterName}, {toDateParameterName})");

                // A comma goes only between entries, because one before the closing parenthesis
                // would break the list. Example: two ranges give (@FromDate0, @ToDate0), then
                // (@FromDate1, @ToDate1) on the next line.
                if (i < ranges.Count - 1)
                {
                    rangesSql.AppendLine(",");
                }
                else
                {
                    rangesSql.AppendLine();
                }

                var fromDate = ranges[i].FromDate;
                var toDate = ranges[i].ToDate;

                parameters[fromDateParameterName] = fromDate;
                parameters[toDateParameterName] = toDate;

                if (fromDate < minDate)
                {
                    minDate = fromDate;
                }

                if (toDate > maxDate)
                {
                    maxDate = toDate;
                }
            }

            // Example: ranges of days 1 to 7 and 15 to 21 give minDate day 1 and maxDate day 21.
            // The outer WHERE limits the scan to that span, and rows from days 8 to 14 are read
            // but match no range in the join.
            parameters["minDate"] = minDate;
            parameters["maxDate"] = maxDate;
            
            var ctes = new CteQueryBuilder();
            // The Ranges CTE turns the parameter pairs into a table, so each statistics row can
            // join every range that contains its date.
            ctes.Add(
                name: "Ranges",
                sql: $"""
                SELECT v.FromDate, v.ToDate
                FROM (VALUES
                {rangesSql}
                ) v(FromDate, ToDate)
                """);
            
            var sb = new StringBuilder();

            sb.AppendLine("SELECT");
            sb.AppendLine("    r.FromDate,");
            sb.AppendLine("    r.ToDate,");
            sb.AppendLine("    pk.GscKeywordId,");
            // Position is cast to DECIMAL(18,4) before AVG, so the average is computed in that
            // type with four decimal places.
            sb.AppendLine("    AVG(CAST(pk.Position AS DECIMAL(18,4))) AS AvgPosition");
            sb.AppendLine("FROM Ranges r");
            sb.AppendLine($"JOIN {TableName} pk");
            // BETWEEN includes both ends, and ranges may overlap, so a row dated inside two ranges
            // counts toward both averages. Two identical ranges join each row twice into the same
            // group, which leaves the average unchanged.
            sb.AppendLine("    ON pk.[Date] BETWEEN r.FromDate AND r.ToDate");
            sb.AppendLine("JOIN tblDorvatixAiToolsGscKeyword k");
            sb.AppendLine("    ON k.Id = pk.GscKeywordId");
            // The keyword join carries the site filter, so rows for keywords of other sites drop
            // out here.
            sb.AppendLine("   AND k.SiteMappingId = @siteMappingId");
            sb.AppendLine("WHERE");
            sb.AppendLine("    pk.[Date] BETWEEN @minDate AND @maxDate");
            sb.AppendLine("GROUP BY");
            sb.AppendLine("    r.FromDate,");
            sb.AppendLine("    r.ToDate,");
            sb.AppendLine("    pk.GscKeywordId");

            // ctes.Build joins the Ranges definition with this SELECT into the final statement.
            var sql = ctes.Build(sb.ToString());

            return await ProjectManyAsync<KeywordPositionRangeProjected>(sql, parameters, cancellationToken);
        }

        public async Task<List<KeywordCurrentPreviousProjected>> GetKeywordPositionsCurrentPreviousAsync(
            Guid siteMappingId,
            DateTime currentFrom,
            DateTime currentTo,
            DateTime previousFrom,
            DateTime previousTo,
            CancellationToken cancellationToken = default)
        {
            // Averages each keyword's position in a current and a previous window in one pass. The
            // WHERE spans previousFrom to currentTo, so the previous window is expected to come
            // first. A row inside that span but outside both windows, such as a day between them,
            // enters neither average.
            var parameters = new Dictionary<string, object>
            {
                ["siteMappingId"] = siteMappingId,
                ["currentFrom"] = currentFrom,
                ["currentTo"] = currentTo,
                ["previousFrom"] = previousFrom,
                ["previousTo"] = previousTo
            };

            var sql = new StringBuilder();

            sql.AppendLine("SELECT");
            sql.AppendLine("    pk.GscKeywordId,");
            // The CASE yields NULL for rows outside the window and AVG skips NULLs, so a keyword
            // with rows in only one window gets NULL for the other. Example: positions 4 and 6 in
            // the current window and 10 in the previous give CurrentAvgPosition 5 and
            // PreviousAvgPosition 10.
            sql.AppendLine("""
                    AVG(CASE 
                        WHEN pk.[Date] BETWEEN @currentFrom AND @currentTo 
                        THEN CAST(pk.Position AS DECIMAL(18,4))
                    END) AS CurrentAvgPosition,
            """);
            sql.AppendLine("""
                    AVG(CASE 
                        WHEN pk.[Date] BETWEEN @previousFrom AND @previousTo 
                        THEN CAST(pk.Position AS DECIMAL(18,4))
                    END) AS PreviousAvgPosition
            """);
            sql.AppendLine($"FROM {TableName} pk");
            sql.AppendLine("JOIN tblDorvatixAiToolsGscKeyword k");
            sql.AppendLine("    ON k.Id = pk.GscKeywordId");
            sql.AppendLine("   AND k.SiteMappingId = @siteMappingId");
            sql.AppendLine("WHERE");
            sql.AppendLine("    pk.[Date] BETWEEN @previousFrom AND @currentTo");
            sql.AppendLine("GROUP BY");
            sql.AppendLine("    pk.GscKeywordId");

            return await ProjectManyAsync<KeywordCurrentPreviousProjected>(sql.ToString(),
                parameters,
                cancellationToken);
        }

        // -------------------------------------
        // SUMMARY PER KEYWORD
        // -------------------------------------
        private static readonly Dictionary<string, string> _sortColumns = new(StringComparer.OrdinalIgnoreCase)
        {
            ["keyword"] = nameof(GscKeywordAggregate.Keyword),
            ["clicks"] = nameof(GscKeywordAggregate.ClicksTotal),
            ["impressions"] = nameof(GscKeywordAggregate.ImpressionsTotal),
            ["ctr"] = nameof(GscKeywordAggregate.CtrTotal),
            ["position"] = nameof(GscKeywordAggregate.PositionTotal),
            ["clicksdiff"] = nameof(GscKeywordAggregate.ClicksDifference),
            ["impressionsdiff"] = nameof(GscKeywordAggregate.ImpressionsDifference),
            ["positiondiff"] = nameof(GscKeywordAggregate.PositionDifference)
        };

        public async Task<(List<GscKeywordAggregate> data, PaginationData pagination)> GetKeywordAggregatesAsync(
            DateRange currentRange,
            DateRange previousRange,
            Guid siteMappingId,
            Guid? gscPageId,
            string searchText,
            string? sortBy,
            bool sortDesc,
            int page,
            int itemsPerPage,
            bool skipNullPositionDifference,
            CancellationToken cancellationToken = default,
            GscAggregateQueryOptions options = null)
        {
            // The sort key goes through GscHelpers.ProcessSortBy before the builder sees it. page
            // and itemsPerPage never reach the builder; ProjectedPaginateAsync alone applies them.
            sortBy = GscHelpers.ProcessSortBy(sortBy);
            
            var queryBuilder = new GscKeywordAggregationQueryBuilderDaily();
            // The builder returns the inner query, the count query, the outer query and one
            // parameter dictionary that all three share.
            var (innerSb, countSql, parameters, outerSql) = queryBuilder.Build(
                currentRange,
                previousRange,
                siteMappingId,
                searchText,
                sortBy,
                sortDesc,
                skipNullPositionDifference,
                gscPageId,
                false,
                options);

            // The selector tells ProjectedPaginateAsync to take the matching total from the
            // summary's MatchingGroups.
            var result = await ProjectedPaginateAsync<GscKeywordAggregate, GscAggregateQuerySummary>(
                innerSb.ToString(),
                countSql,
                outerSql,
                parameters,
                summary => summary.MatchingGroups,
                page,
                itemsPerPage,
                cancellationToken);

            var (items, pagination, summary) = result;
            
            // Totals over all filtered rows, not just this page, travel on the first item only. On
            // an empty page there is no item to carry them, so they are dropped.
            if (items.Count > 0)
            {
                items[0].FilteredClicksTotal = summary.FilteredClicksTotal;
                items[0].FilteredImpressionsTotal = summary.FilteredImpressionsTotal;
                items[0].FilteredPreviousClicksTotal = summary.FilteredPreviousClicksTotal;
                items[0].FilteredPreviousImpressionsTotal = summary.FilteredPreviousImpressionsTotal;
            }

            return (items, pagination);
        }
        
        public async Task<GscKeywordAggregate?> GetKeywordAggregateByPageAsync(
            DateRange currentRange,
            DateRange previousRange,
            Guid siteMappingId,
            Guid gscPageId,
            string keyword,
            CancellationToken cancellationToken = default)
        {
            // Reuses the paged aggregation builder for one keyword on one page. The keyword goes
            // in the search text position, exactSearchText is set, the sort arguments stay at
            // their defaults, and the count and outer queries are discarded.
            var queryBuilder = new GscKeywordAggregationQueryBuilderDaily();
            var (innerSb, _, parameters, _) = queryBuilder.Build(
                currentRange,
                previousRange,
                siteMappingId,
                keyword,
                default,
                default,
                false,
                gscPageId,
                exactSearchText: true
            );
            
            // Only the inner query runs. A null result is passed on to the caller, unlike the
            // summary methods, which substitute an empty object.
            return await ProjectOneAsync<GscKeywordAggregate>(innerSb.ToString(), parameters, cancellationToken);
        }

        // -------------------------------------
        // LOAD METRICS FOR CHARTS
        // -------------------------------------
        public async Task<List<StatisticProjected>> GetKeywordsSummaryByRangeAsync(
            Guid siteMappingId,
            DateTime currentFrom,
            DateTime currentTo,
            CancellationToken cancellationToken)
        {
            // Only the current window is requested, so the series carries no previous-period
            // comparison.
            var queryBuilder = new GscKeywordSummaryByRangeQueryBuilderDaily();
            var (sql, parameters) = queryBuilder.Build(siteMappingId, currentFrom, currentTo);

            return await ProjectManyAsync<StatisticProjected>(sql, parameters, cancellationToken);
        }

        // -------------------------------------
        // LOAD POSITION OVERVIEW FOR KEYWORDS
        // -------------------------------------
        public async Task<List<GscKeywordPositionProjected>> GetKeywordPositionsAsync(
            Guid siteMappingId,
            IEnumerable<Guid> gscKeywordIds,
            DateTime fromDate,
            DateTime toDate,
            CancellationToken cancellationToken)
        {
            // An empty id list returns early without building a query.
            if (! gscKeywordIds.Any())
            {
                return new List<GscKeywordPositionProjected>();
            }
            
            var queryBuilder = new GscKeywordPositionQueryBuilderDaily();
            var (sql, parameters) = queryBuilder.Build(siteMappingId, gscKeywordIds, fromDate, toDate);
            
            return await ProjectManyAsync<GscKeywordPositionProjected>(sql, parameters, cancellationToken);
        }
        
        // -------------------------------------
        // LOAD POSITION OVERVIEW FOR KEYWORDS BY PAGE
        // -------------------------------------
        public async Task<List<GscKeywordPositionProjected>> GetKeywordPositionsByPageAsync(
            Guid siteMappingId,
            Guid gscPageId,
            DateTime fromDate,
            DateTime toDate,
            CancellationToken cancellationToken)
        {
            // There is no empty check here, because a single page id is always supplied.
            var queryBuilder = new GscKeywordPositionByPageQueryBuilderDaily();
            var (sql, parameters) = queryBuilder.Build(siteMappingId, gscPageId, fromDate, toDate);
            
            return await ProjectManyAsync<GscKeywordPositionProjected>(sql, parameters, cancellationToken);
        }

        // -------------------------------------
        // PAGE AGGREGATES
        // -------------------------------------
        public async Task<(List<GscPageAggregate> data, PaginationData pagination)> GetPageAggregatesAsync(
            Guid siteMappingId,
            PeriodLength period,
            string searchText,
            string? sortBy,
            bool sortDesc,
            int page,
            int itemsPerPage,
            bool skipNullPositionDifference,
            CancellationToken cancellationToken = default,
            GscAggregateQueryOptions options = null)
        {
            // Follows the same flow as GetKeywordAggregatesAsync, but takes a PeriodLength instead
            // of explicit current and previous ranges.
            var queryBuilder = new GscPageAggregationQueryBuilderDaily();
            var (innerSb, parameters, countSql, outerSql) = queryBuilder.Build(
                siteMappingId,
                period,
                searchText,
                sortBy,
                sortDesc,
                skipNullPositionDifference,
                gscKeywordId: null,
                options: options);

            var result = await ProjectedPaginateAsync<GscPageAggregate, GscAggregateQuerySummary>(
                innerSb.ToString(),
                outerSql,
                countSql.ToString(),
                parameters,
                summary => summary.MatchingGroups,
                page,
                itemsPerPage,
                cancellationToken);

            var (items, pagination, summary) = result;
            
            // As with keywords, the filtered totals go onto the first item only and are dropped
            // when the page is empty.
            if (items.Count > 0)
            {
                items[0].FilteredClicksTotal = summary.FilteredClicksTotal;
                items[0].FilteredImpressionsTotal = summary.FilteredImpressionsTotal;
                items[0].FilteredPreviousClicksTotal = summary.FilteredPreviousClicksTotal;
                items[0].FilteredPreviousImpressionsTotal = summary.FilteredPreviousImpressionsTotal;
            }
            
            return (items, pagination);
        }

        public async Task<List<GscPageAggregate>> GetPageAggregatesByKeywordAsync(
            ListPageStatisticByKeywordInput input,
            CancellationToken cancellationToken = default)
        {
            var queryBuilder = new GscPageAggregationQueryBuilderDaily();
            // Uses the same builder filtered to one keyword, with null position differences
            // skipped and no pagination. The count query is discarded. input.SiteMappingId.Value
            // throws InvalidOperationException when SiteMappingId is null.
            var (innerSb, parameters, _, outerSql) = queryBuilder.Build(
                siteMappingId: input.SiteMappingId.Value,
                input.Period,
                searchText: null,
                sortBy: input.SortBy,
                sortDesc: input.SortDesc,
                skipNullPositionDifference: true,
                gscKeywordId: input.GscKeywordId,
                options: default);

            // The outer query is appended to the inner one so both run as a single statement
            // through ProjectManyAsync.
            innerSb.AppendLine();
            innerSb.AppendLine(outerSql);

            return await ProjectManyAsync<GscPageAggregate>(innerSb.ToString(), parameters, cancellationToken);
        }

        // -------------------------------------
        // POSITION OVERVIEW FOR PAGES
        // -------------------------------------
        public async Task<List<GscPagePositionProjected>> GetPagePositionsAsync(
            Guid siteMappingId,
            IEnumerable<Guid> gscPageIds,
            DateTime fromDate,
            DateTime toDate,
            CancellationToken cancellationToken)
        {
            // An empty id list returns early without building a query.
            if (! gscPageIds.Any())
            {
                return new List<GscPagePositionProjected>();
            }
            
            // The page ids travel as one table-valued parameter rather than one parameter per id,
            // so a long list does not lengthen the SQL text.
            var inParameters = GuidParameterTable.CreateTvpDataTable(gscPageIds);
            
            var queryBuilder = new GscPagePositionQueryBuilderDaily();
            var (sb, parameters) = queryBuilder.Build(siteMappingId, fromDate, toDate, inParameters);
            return await ProjectManyAsync<GscPagePositionProjected>(sb.ToString(), parameters, cancellationToken);
        }

        // -------------------------------------
        // SUMMARY FOR SINGLE PAGE
        // -------------------------------------
        public async Task<PageStatisticSummaryProjected> GetPageSummaryByPageAsync(
            Guid siteMappingId,
            Guid gscPageId,
            DateTime currentFrom,
            DateTime currentTo,
            DateTime previousFrom,
            DateTime previousTo,
            CancellationToken cancellationToken)
        {
            var queryBuilder = new GscPageSummaryByPageQueryBuilderDaily();
            var (sql, parameters) = queryBuilder.Build(siteMappingId, gscPageId, currentFrom, currentTo, previousFrom, previousTo);

            var result = await ProjectOneAsync<PageStatisticSummaryProjected>(sql, parameters, cancellationToken);

            // A missing row is replaced by an empty summary, so callers always get an object.
            return result ?? new PageStatisticSummaryProjected();
        }

        // -------------------------------------
        // LOAD METRICS FOR SELECTED PAGE CHART
        // -------------------------------------
        public async Task<List<StatisticProjected>> GetPageMetricsAsync(
            Guid siteMappingId,
            Guid gscPageId,
            DateTime currentFrom,
            DateTime currentTo,
            CancellationToken cancellationToken)
        {
            // Only the current window is requested for the selected page's chart series.
            var queryBuilder = new GscPageMetricsQueryBuilderDaily();
            var (sql, parameters) = queryBuilder.Build(siteMappingId, gscPageId, currentFrom, currentTo);

            return await ProjectManyAsync<StatisticProjected>(sql, parameters, cancellationToken);
        }
    }
}
