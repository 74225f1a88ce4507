/*
 * Queries and trims the text generation log table, which holds per-site-profile logs of several
 * log types. One projection pairs each site profile with its latest assessment log, and another
 * returns the latest log text for every profile and non-assessment log type. TruncateLogsAsync
 * keeps only the newest few logs per profile and type. The assessment log type is inlined into the
 * SQL as its integer enum value rather than passed as a parameter.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class TextGenerationLogRepository : Repository<TextGenerationLog>, ITextGenerationLogRepository
{
    #region Constructor
    public TextGenerationLogRepository(IDbExecutor dbExecutor)
        : base(dbExecutor)
    {
    }
    #endregion

    #region Properties
    public override string TableName => "tblDorvatixAiToolsTextGenerationLog";
    #endregion

    #region Methods
    public Task<List<TextGenerationLogProjected>> ProjectManyTextGenerationLogsAsync(Guid? siteDefinitionId, params SiteProfileCategory[] categories)
    {
        // With no categories no profile can match, so an empty list is returned without running a
        // query.
        if (categories.Length == 0)
        {
            return Task.FromResult(new List<TextGenerationLogProjected>());
        }

        List<string> filters = [];

        if (siteDefinitionId.HasValue)
        {
            filters.Add("s.SiteDefinitionId = @SiteDefinitionId");
        }

        // Categories become an IN list on the site profile's Category column, and parameters
        // starts from the values BuildSqlWhereIn generates.
        StringBuilder categoryWhereInSql = BuildSqlWhereIn<int>(
            "s.Category",
            [.. categories.Select(x => (int)x)],
            out Dictionary<string, object> parameters);

        filters.Add(categoryWhereInSql.ToString());

        // The filters apply to the site profile alias s, and the projection query appends them
        // after its join.
        string sqlWhere = filters.Count > 0
            ? " WHERE " + string.Join(" AND ", filters)
            : string.Empty;

        string sql = this.BuildTextGenerationLogProjectionQuery(sqlWhere: sqlWhere);

        // SiteDefinitionId is always added, as null when no site filter is set, in which case the
        // SQL never references it.
        parameters.Add("SiteDefinitionId", siteDefinitionId);

        return ProjectManyAsync<TextGenerationLogProjected>(sqlQuery: sql, parameters: parameters);
    }

    /// <summary>
    /// Builds a SQL query that retrieves site profiles from tblDorvatixAiToolsSiteProfile LEFT JOINed with
    /// the most recent (by Started date) site profile assessment log per site profile.
    /// </summary>
    /// <param name="sqlWhere">Optional SQL WHERE fragment applied to the base site profiles (e.g. " WHERE s.Category = 2"). When null or empty all profiles are returned.</param>
    /// <returns>SQL projection query string.</returns>
    private string BuildTextGenerationLogProjectionQuery(
    string? sqlWhere = null)
    {
        StringBuilder sql = new("SELECT ");
        sql.AppendLine("s.Id AS SiteProfileId, ");
        sql.AppendLine($"s.Language, ");
        sql.AppendLine($"s.SiteDefinitionId, ");
        sql.AppendLine($"l.TotalItems, ");
        sql.AppendLine($"l.TotalFailed, ");
        sql.AppendLine($"l.TotalSucceeded, ");
        sql.AppendLine($"l.Text, ");
        sql.AppendLine($"l.Status, ");
        sql.AppendLine($"l.Duration, ");
        sql.AppendLine($"l.Started, ");
        sql.AppendLine($"l.LogType ");
        sql.AppendLine("FROM tblDorvatixAiToolsSiteProfile s ");
        // Derived table l2 finds the latest Started per profile among assessment logs, and joining
        // back on both columns fetches the whole log row. The LogType test is repeated on l1 so a
        // log of another type with the same Started time is not picked. Two assessment logs
        // sharing the latest Started both match, which gives two rows for that profile.
        sql.AppendLine($"LEFT JOIN (");
        sql.AppendLine($" SELECT l1.* FROM {this.TableName} l1");
        sql.AppendLine($" INNER JOIN (");
        sql.AppendLine($"   SELECT SiteProfileId, MAX(Started) AS Started ");
        sql.AppendLine($"   FROM {this.TableName} ");
        sql.AppendLine($"   WHERE LogType = {(int)LogType.SiteProfileAssessment} ");
        sql.AppendLine($"   GROUP BY SiteProfileId ");
        sql.AppendLine($"  ) l2 ");
        sql.AppendLine($"  ON ");
        sql.AppendLine($"  l2.SiteProfileId=l1.SiteProfileId ");
        sql.AppendLine($"  AND ");
        sql.AppendLine($"  l2.Started=l1.Started ");
        sql.AppendLine($"  AND l1.LogType = {(int)LogType.SiteProfileAssessment} ");
        sql.AppendLine($") l");
        // The LEFT JOIN keeps profiles with no assessment log, and their log columns are null.
        sql.AppendLine($"ON s.Id = l.SiteProfileId ");

        if (!string.IsNullOrEmpty(sqlWhere))
        {
            sql.AppendLine($" ");
            sql.AppendLine(sqlWhere);
            sql.AppendLine($" ");
        }

        return sql.ToString();
    }

    public Task<List<AssessmentLogErrorProjected>> ProjectLatestAssessmentLogErrorsAsync(CancellationToken cancellationToken = default)
    {
        // ROW_NUMBER runs per profile and log type, newest Started first with Id breaking ties, so
        // RowNumber = 1 keeps exactly one latest log per pair. In the $$ raw string, {{...}}
        // interpolates while single braces stay literal.
        string sql =
            $$"""
            SELECT SiteProfileId, LogType, Text
            FROM (
                SELECT
                    SiteProfileId,
                    LogType,
                    Text,
                    ROW_NUMBER() OVER (
                        PARTITION BY SiteProfileId, LogType
                        ORDER BY Started DESC, Id DESC) AS RowNumber
                FROM tblDorvatixAiToolsTextGenerationLog
                WHERE LogType <> {{(int)LogType.SiteProfileAssessment}}
            ) logs
            WHERE RowNumber = 1;
            """;

        return ProjectManyAsync<AssessmentLogErrorProjected>(sql, cancellationToken: cancellationToken);
    }

    public Task TruncateLogsAsync(CancellationToken cancellationToken = default)
    {
        // The limit applies to each SiteProfileId and LogType pair.
        const int limitPerSiteAndCategory = 7;

        // Rows are ranked newest first within each pair, and any ranked beyond the limit are
        // deleted. For example, a profile with ten assessment logs keeps the seven newest and
        // loses ranks 8 to 10. Assessment logs are trimmed too, since no log type is excluded.
        string sql =
            $$"""
            WITH RankedLogs AS (
                SELECT Id,
                    ROW_NUMBER() OVER (
                        PARTITION BY SiteProfileId, LogType
                        ORDER BY Started DESC, Id DESC) AS RowNumber
            FROM tblDorvatixAiToolsTextGenerationLog
            )
            DELETE l
            FROM tblDorvatixAiToolsTextGenerationLog l
            INNER JOIN RankedLogs r ON l.Id = r.Id
            WHERE r.RowNumber > {{limitPerSiteAndCategory}};
            """;

        // An empty parameter array is passed because the only value is inlined as a constant.
        return ExecuteNonQueryAsync(sql, Array.Empty<IDbDataParameter>(), cancellationToken: cancellationToken);
    }

    #endregion
}
