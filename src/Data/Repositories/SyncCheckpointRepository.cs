/*
 * Builds parameterized SQL over the sync checkpoint table for one site mapping, either to read
 * checkpoints whose date range lies inside a window or to delete checkpoints outside one. Both
 * methods grow a StringBuilder of AND clauses alongside a name-to-value dictionary, so each
 * optional filter adds its SQL text and its parameter together. The finished text and values then
 * go to the base repository's query or non-query helpers. Service type and period type filters are
 * built the same way in both methods.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class SyncCheckpointRepository : Repository<SyncCheckpoint>, ISyncCheckpointRepository
{
    #region Constructor
    public SyncCheckpointRepository(IDbExecutor dbExecutor)
        : base(dbExecutor)
    {
    }
    #endregion

    #region Properties
    public override string TableName => "tblDorvatixAiToolsSyncCheckpoint";
    #endregion

    #region Methods
    public async Task<List<SyncCheckpoint>> GetManyAsync(Guid siteMappingId, DateTime startDate, DateTime endDate, ServiceType? serviceType, GscPeriodType[] periodTypes, CancellationToken cancellationToken = default)
    {
        // Only the WHERE fragment is built here, and it is passed with the values to the base
        // GetManyAsync. A checkpoint matches only when both its StartDate and EndDate fall inside
        // [startDate, endDate], so one that overlaps either edge is left out.
        StringBuilder sql = new(@$"WHERE SiteMappingId = @SiteMappingId ");
        sql.AppendLine("AND StartDate >= @startDate");
        sql.AppendLine("AND EndDate <= @endDate");

        Dictionary<string, object> values =
            new()
            {
                ["SiteMappingId"] = siteMappingId,
                ["startDate"] = startDate,
                ["endDate"] = endDate
            };

        // A null serviceType means no service filter; otherwise the enum is stored as its integer
        // value.
        if (serviceType.HasValue)
        {
            sql.AppendLine("AND ServiceType = @serviceType");
            values["serviceType"] = (int)serviceType.Value;
        }

        if (periodTypes is not null)
        {
            // One period type uses a plain equality, while several go through BuildSqlWhereIn,
            // whose generated parameter names are merged into values. A null array skips the
            // filter, but an empty array is not caught here and goes to BuildSqlWhereIn.
            if (periodTypes.Length == 1)
            {
                GscPeriodType gscPeriodType = periodTypes[0];
                sql.AppendLine("AND PeriodType = @periodType");
                values["periodType"] = (int)gscPeriodType;
            }
            else
            {
                StringBuilder whereInSql = BuildSqlWhereIn(columnName: "PeriodType", values: periodTypes.Select(x => (int)x).ToList(), out Dictionary<string, object> whereInValues);
                sql.AppendLine($"AND {whereInSql}");
                values.Merge(whereInValues);
            }
        }

        return await GetManyAsync(sql.ToString(), values, cancellationToken);
    }

    public async Task<bool> DeleteManyAsync(
        Guid siteMappingId,
        DateTime? beforeDate,
        DateTime? afterDate,
        ServiceType? serviceType,
        GscPeriodType[] periodTypes,
        CancellationToken cancellationToken = default)
    {
        StringBuilder sql = new();
        sql.AppendLine($"DELETE FROM {TableName}");
        // SiteMappingId is always required, so a delete never spans more than one site mapping.
        sql.AppendLine(@$"WHERE ");
        sql.AppendLine(@$"SiteMappingId = @siteMappingId ");

        Dictionary<string, object> values =
            new()
            {
                ["siteMappingId"] = siteMappingId
            };

        if (serviceType.HasValue)
        {
            sql.AppendLine("AND ServiceType = @serviceType");
            values["serviceType"] = (int)serviceType.Value;
        }

        if (periodTypes is not null)
        {
            if (periodTypes.Length == 1)
            {
                GscPeriodType gscPeriodType = periodTypes[0];
                sql.AppendLine("AND PeriodType = @periodType");
                values["periodType"] = (int)gscPeriodType;
            }
            else
            {
                StringBuilder whereInSql = BuildSqlWhereIn(columnName: "PeriodType", values: periodTypes.Select(x => (int)x).ToList(), out Dictionary<string, object> whereInValues);
                sql.AppendLine($"AND {whereInSql}");
                values.Merge(whereInValues);
            }
        }

        // With both dates, the rows removed are those outside the window: for beforeDate B and
        // afterDate A, a checkpoint ending before B or starting after A is deleted, and one lying
        // between them stays. With one date, only its own clause is used, picked by the ?? over
        // the null other clause.
        if (beforeDate.HasValue || afterDate.HasValue)
        {
            string? beforeDateClause = beforeDate.HasValue ? "EndDate < @beforeDate" : null;
            string? afterDateClause = afterDate.HasValue ? "StartDate > @afterDate" : null;
            if (beforeDate.HasValue && afterDate.HasValue)
            {
                sql.AppendLine($"AND ({beforeDateClause} OR {afterDateClause})");
            }
            else
            {
                sql.AppendLine(@$"AND {beforeDateClause ?? afterDateClause}");
            }

            if (beforeDate.HasValue)
            {
                values["beforeDate"] = beforeDate;
            }

            if (afterDate.HasValue)
            {
                values["afterDate"] = afterDate;
            }
        }

        int result = await ExecuteNonQueryAsync(sql.ToString(), BuildDbParameters(values), cancellationToken);

        // True when at least one row was deleted.
        return result > 0;
    }


    #endregion
}
