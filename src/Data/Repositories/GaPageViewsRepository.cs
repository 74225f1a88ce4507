/*
 * Reads and deletes page-view rows for one site mapping, reaching the site through a join from
 * each row's GscPageId to tblDorvatixAiToolsGscPage. The two readers build SQL with placeholders
 * and pass it, with a name-to-value dictionary, to ProjectManyAsync. The delete turns its
 * dictionary into DbParameter objects itself and runs a non-query. Each optional filter adds a SQL
 * clause and its matching parameter together, so the two must stay in step.
 */
using System.Data.Common;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class GaPageViewsRepository(IDbExecutor dbExecutor) : Repository<GaPageViews>(dbExecutor), IGaPageViewsRepository
{
    public override string TableName => "tblDorvatixAiToolsGaPageViews";

    public async Task<List<GaPageViews>> GetManyAsync(Guid siteMappingId, DateTime fromDate, DateTime toDate, Guid? gscPageId = null, CancellationToken cancellationToken = default)
    {
        Dictionary<string, object?> parameters = new()
            {
                { "SiteMappingId", siteMappingId },
                { "fromDate", fromDate },
                { "toDate", toDate },
            };

        StringBuilder sb = new();
        sb.AppendLine($"SELECT pv.* FROM {TableName} pv");
        sb.AppendLine($"JOIN tblDorvatixAiToolsGscPage p on pv.GscPageId = p.Id");
        // Testing the site inside the join condition drops page views whose page belongs to
        // another site; for this inner join the effect is the same as a WHERE test.
        sb.AppendLine($"AND p.SiteMappingId = @SiteMappingId");
        // BETWEEN includes both ends, so rows dated exactly fromDate or toDate are returned.
        sb.AppendLine($"WHERE (pv.Date BETWEEN @fromDate AND @toDate)");

        if (gscPageId.HasValue)
        {
            sb.AppendLine($"AND (pv.GscPageId = @GscPageId)");
            parameters["GscPageId"] = gscPageId;
        }

        return await ProjectManyAsync<GaPageViews>(sb.ToString(), parameters, cancellationToken);
    }

    public async Task<List<GaPageViews>> GetManyAsync(Guid siteMappingId, List<DateTime> dates, Guid? gscPageId = null, CancellationToken cancellationToken = default)
    {
        // The helper yields the date condition and a new parameter dictionary. The site and page
        // parameters are then added to that same dictionary, so every placeholder draws from one
        // set.
        StringBuilder whereSb = BuildSqlWhereIn("pv.Date", dates, out Dictionary<string, object?> parameters);
        parameters[nameof(siteMappingId)] = siteMappingId;

        StringBuilder sb = new();
        sb.AppendLine($"SELECT pv.* FROM {TableName} pv");
        sb.AppendLine($"JOIN tblDorvatixAiToolsGscPage p on pv.GscPageId = p.Id");
        sb.AppendLine("WHERE p.SiteMappingId = @siteMappingId");
        sb.AppendLine($"AND {whereSb}");

        if (gscPageId.HasValue)
        {
            sb.AppendLine($"AND (pv.GscPageId = @gscPageId)");
            parameters["gscPageId"] = gscPageId;
        }

        return await ProjectManyAsync<GaPageViews>(sb.ToString(), parameters, cancellationToken);
    }

    public async Task<bool> DeleteManyAsync(Guid siteMappingId, DateTime? beforeDate, DateTime? afterDate, CancellationToken cancellationToken = default)
    {
        StringBuilder sb = new();
        sb.AppendLine($"DELETE pv FROM {TableName} pv");
        sb.AppendLine($"JOIN tblDorvatixAiToolsGscPage p on pv.GscPageId = p.Id");
        sb.AppendLine($"WHERE ");
        sb.AppendLine($"p.SiteMappingId = @siteMappingId ");

        Dictionary<string, object?> parameters = new()
            {
                { nameof(siteMappingId), siteMappingId }
            };

        // With neither date, only the site test remains and every page view of the site is
        // deleted. With both dates, rows before beforeDate or after afterDate are deleted, so the
        // rows from beforeDate through afterDate are kept.
        if (beforeDate.HasValue || afterDate.HasValue)
        {
            string? beforeSql = beforeDate.HasValue ? "pv.Date < @beforeDate" : null;
            string? afterSql = afterDate.HasValue ? "pv.Date > @afterDate" : null;

            if (beforeDate.HasValue && afterDate.HasValue)
            {
                sb.AppendLine($"AND ({beforeSql} OR {afterSql})");
            }
            else
            {
                sb.AppendLine($"AND {beforeSql ?? afterSql}");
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

        var dbParams = BuildDbParameters(parameters);

        int affectedRows = await ExecuteNonQueryAsync(sb.ToString(), dbParams, cancellationToken);
        // Returns true when at least one row was removed; deleting nothing gives false.
        return affectedRows > 0;
    }
}
