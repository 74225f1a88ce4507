/*
 * Reads and deletes per-period page-view rows. Every query joins the page table and filters on its
 * SiteMappingId, so a page-view row reaches a site only through its page. Each method builds its
 * SQL in a StringBuilder and adds a value to a parameter dictionary for every placeholder it
 * appends; the dictionary key is the placeholder name without the @. The period-type and page
 * filters are added only when the caller supplies them. Reads go through ProjectManyAsync, and
 * deletes go through ExecuteNonQueryAsync with BuildDbParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

/// <summary>
/// Per-period page-view statistics repository; the only site-level key it uses is the page's
/// SiteMappingId.
/// </summary>
internal class PeriodicGaPageViewsRepository(IDbExecutor dbExecutor)
    : Repository<GaPageViewsPeriodic>(dbExecutor), IPeriodicGaPageViewsRepository
{
    public override string TableName => "tblDorvatixAiToolsGaPageViewsPeriodic";

    /// <summary>
    /// Returns rows whose whole period lies inside one window, for pages of the given site mapping.
    /// </summary>
    public async Task<List<GaPageViewsPeriodic>> GetManyAsync(
        Guid siteMappingId,
        DateTime startDate,
        DateTime endDate,
        GscPeriodType? periodType,
        Guid? gscPageId,
        CancellationToken cancellationToken = default)
    {

        var parameters = new Dictionary<string, object?>
        {
            { "siteMappingId", siteMappingId },
            { "startDate", startDate },
            { "endDate", endDate }
        };

        var sqlBuilder = new StringBuilder();
        sqlBuilder.AppendLine($"SELECT pv.* FROM {TableName} pv ");
        sqlBuilder.AppendLine("JOIN tblDorvatixAiToolsGscPage p ");
        sqlBuilder.AppendLine("ON pv.GscPageId = p.Id ");
        // The site filter sits in the ON clause of an inner join, so it excludes rows just as a
        // WHERE condition would.
        sqlBuilder.AppendLine("AND p.SiteMappingId = @siteMappingId ");
        // Both bounds are inclusive and cover the whole period, so a row that starts before
        // startDate or ends after endDate is left out.
        sqlBuilder.AppendLine("WHERE pv.StartDate >= @startDate ");
        sqlBuilder.AppendLine("AND pv.EndDate <= @endDate ");

        if (periodType.HasValue)
        {
            sqlBuilder.AppendLine("AND pv.PeriodType = @periodType ");
            // The enum is passed as its int value.
            parameters["periodType"] = (int)periodType.Value;
        }

        if (gscPageId.HasValue)
        {
            sqlBuilder.AppendLine("AND pv.GscPageId = @gscPageId ");
            parameters["gscPageId"] = gscPageId;
        }

        return await ProjectManyAsync<GaPageViewsPeriodic>(sqlBuilder.ToString(), parameters, cancellationToken);
    }

    /// <summary>
    /// Matches rows against a list of periods instead of one window. A row qualifies when its
    /// StartDate equals some range's FromDate and its EndDate is at or before that range's ToDate.
    /// </summary>
    public async Task<List<GaPageViewsPeriodic>> GetManyAsync(
        Guid siteMappingId,
        List<DateRange> dateRanges,
        GscPeriodType? periodType,
        Guid? gscPageId,
        CancellationToken cancellationToken = default)
    {
        // Without this early return the loop below would emit an empty "AND ( )" group.
        if(dateRanges.Count == 0)
        {
            return [];
        }

        var parameters = new Dictionary<string, object?>
        {
            { "siteMappingId", siteMappingId }
        };

        var sqlBuilder = new StringBuilder();
        sqlBuilder.AppendLine($"SELECT pv.* FROM {TableName} pv ");
        sqlBuilder.AppendLine("JOIN tblDorvatixAiToolsGscPage p ");
        sqlBuilder.AppendLine("ON pv.GscPageId = p.Id ");
        sqlBuilder.AppendLine("WHERE ");
        sqlBuilder.AppendLine("p.SiteMappingId = @siteMappingId ");

        if (periodType.HasValue)
        {
            sqlBuilder.AppendLine("AND pv.PeriodType = @periodType ");
            parameters["periodType"] = (int)periodType.Value;
        }

        if (gscPageId.HasValue)
        {
            sqlBuilder.AppendLine("AND pv.GscPageId = @gscPageId ");
            parameters["gscPageId"] = gscPageId;
        }

        // The per-range clauses are ORed inside one parenthesised group, so the site, period-type
        // and page filters still apply to every range.
        sqlBuilder.AppendLine("AND (");
        for (var i = 0; i < dateRanges.Count; i++)
        {
            var startParam = $"@start_{i}";
            var endParam = $"@end_{i}";

            var dateRange = dateRanges[i];
            // Slicing off the leading @ gives the dictionary key. With two ranges the keys are
            // start_0, end_0, start_1 and end_1, and the group reads (… = @start_0 AND … <=
            // @end_0) OR (… = @start_1 AND … <= @end_1).
            parameters[startParam[1..]] = dateRange.FromDate;
            parameters[endParam[1..]] = dateRange.ToDate;

            sqlBuilder.Append($"(pv.{nameof(GaPageViewsPeriodic.StartDate)} = {startParam} ");
            sqlBuilder.Append($"AND pv.{nameof(GaPageViewsPeriodic.EndDate)} <= {endParam})");

            // OR goes only between clauses, so the last clause is followed directly by the closing
            // parenthesis.
            if (i < dateRanges.Count - 1)
            {
                sqlBuilder.AppendLine(" OR ");
            }
        }
        sqlBuilder.AppendLine(")");

        return await ProjectManyAsync<GaPageViewsPeriodic>(sqlBuilder.ToString(), parameters, cancellationToken);
    }

    /// <summary>
    /// Deletes page-view rows of one site mapping, optionally limited to one period type and to
    /// rows outside a date window, and reports whether anything was removed.
    /// </summary>
    public async Task<bool> DeleteManyAsync(
        Guid siteMappingId,
        DateTime? beforeDate,
        DateTime? afterDate,
        GscPeriodType? periodType,
        CancellationToken cancellationToken = default)
    {
        var parameters = new Dictionary<string, object?>
        {
            { "siteMappingId", siteMappingId }
        };

        var builder = new StringBuilder();
        builder.AppendLine($"DELETE pv FROM {TableName} AS pv");
        builder.AppendLine("JOIN tblDorvatixAiToolsGscPage AS p ");
        builder.AppendLine("ON pv.GscPageId = p.Id ");
        builder.AppendLine("WHERE ");
        builder.AppendLine("p.SiteMappingId = @siteMappingId ");

        if (periodType.HasValue)
        {
            builder.AppendLine("AND pv.PeriodType = @periodType ");
            parameters["periodType"] = (int)periodType.Value;
        }

        // With neither date, the date filter is skipped and every row of the site is deleted, or
        // every row of the period type if one is given.
        if (beforeDate.HasValue || afterDate.HasValue)
        {
            var beforeQuery = beforeDate.HasValue ? "pv.EndDate < @beforeDate" : null;
            var afterQuery = afterDate.HasValue ? "pv.StartDate > @afterDate" : null;

            if (beforeDate.HasValue && afterDate.HasValue)
            {
                // With both dates, rows ending before beforeDate or starting after afterDate are
                // removed. For example, beforeDate day 10 and afterDate day 20 removes a row
                // ending on day 9 and a row starting on day 21, and keeps a row spanning days 5 to
                // 12.
                builder.AppendLine($"AND ({beforeQuery} OR {afterQuery})");
            }
            else
            {
                // Only one of the two conditions is non-null here, and the coalesce picks it.
                builder.AppendLine($"AND {beforeQuery ?? afterQuery}");
            }

            // Add parameters
            if (beforeDate.HasValue)
            {
                parameters["beforeDate"] = beforeDate;
            }

            if (afterDate.HasValue)
            {
                parameters["afterDate"] = afterDate;
            }
        }

        var sql = builder.ToString();

        var rowsAffected = await ExecuteNonQueryAsync(sql, BuildDbParameters(parameters), cancellationToken);
        // Returns true when at least one row was deleted, and false when nothing matched.
        return rowsAffected > 0;
    }
}
