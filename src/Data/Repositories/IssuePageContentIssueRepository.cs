/*
 * Keeps the links between issue pages and content issues in SQL tables, as the opening paragraph
 * describes. Every method builds a SQL string from column names taken with nameof and passes
 * values as named parameters. Some methods join the link table to tblDorvatixAiToolsContentIssue so
 * they can filter on the issue's type, site, target or language. Statements run through the
 * DbExecutor held by the Repository base. The empty-input guards return without touching the
 * database. No method opens a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories
{
	/// <summary>
	/// Reads go through the base ProjectManyAsync. Writes go straight to
	/// DbExecutor.ExecuteNonQueryAsync, using parameters built by RepositoryBase.BuildDbParameters.
	/// </summary>
	internal class IssuePageContentIssueRepository : Repository<IssuePageContentIssue>, IIssuePageContentIssueRepository
	{
		public IssuePageContentIssueRepository(IDbExecutor dbExecutor) : base(dbExecutor)
		{ }

		/// <summary>
		/// DeleteByIssuePageIdsAsync and both update methods use this name. The other SQL in this
		/// class writes the link and content issue table names inline.
		/// </summary>
		public override string TableName => "tblDorvatixAiToolsIssuePageContentIssue";

        public Task<List<IssuePageContentIssueProjected>> ProjectManyAsync(
            ContentIssueType[] contentIssueTypes,
            Guid? siteProfileId = null,
            CancellationToken cancellationToken = default)
        {
            // An empty type list returns an empty list without running a query, so BuildSqlWhereIn
            // never receives an empty list.
            if (contentIssueTypes.Length == 0)
            {
                return Task.FromResult(new List<IssuePageContentIssueProjected>());
            }

            StringBuilder sqlBuilder = new();

            sqlBuilder.Append("SELECT i.*, ci.SiteProfileId ");
            sqlBuilder.Append("FROM tblDorvatixAiToolsIssuePageContentIssue i ");
            sqlBuilder.Append("INNER JOIN tblDorvatixAiToolsContentIssue ci ");
            sqlBuilder.Append("ON i.ContentIssueId = ci.Id ");

            // The enum values are cast to int, so the IN list compares against the stored integer
            // column. The out dictionary holds one entry per parameter that the fragment refers
            // to.
            var sqlWhereIn = RepositoryBase.BuildSqlWhereIn(
                nameof(ContentIssue.ContentIssueType),
                contentIssueTypes.Select(x => (int)x).ToList(),
                out var parameters);

            sqlBuilder.Append("WHERE ");
            sqlBuilder.Append(sqlWhereIn);

            // The site filter is added to the same dictionary BuildSqlWhereIn filled. For example,
            // types {A, B} plus a site id give the IN fragment followed by "AND ci.SiteProfileId =
            // @siteProfileId".
            if (siteProfileId.HasValue)
            {
                sqlBuilder.Append(" AND ci.SiteProfileId = @siteProfileId");
                parameters["siteProfileId"] = siteProfileId.Value;
            }

            return ProjectManyAsync<IssuePageContentIssueProjected>(
                sqlBuilder.ToString(),
                parameters,
                cancellationToken);
        }

        public Task DeleteManyAsync(IEnumerable<Guid> siteProfileIds, CancellationToken cancellationToken = default)
        {
            // If no site ids are given, the method returns a completed task and sends no
            // statement.
            if (!siteProfileIds.Any())
            {
                return Task.CompletedTask;
            }

            StringBuilder sqlBuilder = new();

            // Only link rows are deleted. The content issue rows on the joined table stay. The
            // site id column is qualified with the "issue" alias because the filter applies to the
            // joined table.
            sqlBuilder.Append("DELETE i ");
            sqlBuilder.Append("FROM tblDorvatixAiToolsIssuePageContentIssue i ");
            sqlBuilder.Append("INNER JOIN tblDorvatixAiToolsContentIssue issue ");
            sqlBuilder.Append("ON i.ContentIssueId = issue.Id ");

            var sqlWhereIn = RepositoryBase.BuildSqlWhereIn(
                $"issue.{nameof(ContentIssue.SiteProfileId)}",
                siteProfileIds.ToList(),
                out var parameters);

            sqlBuilder.Append("WHERE ");
            sqlBuilder.Append(sqlWhereIn);
            
            var sql = sqlBuilder.ToString();
            var dataParameters = RepositoryBase.BuildDbParameters(parameters);

            return DbExecutor.ExecuteNonQueryAsync(
                sql,
                CommandType.Text,
                dataParameters,
                cancellationToken);
        }

        public async Task DeleteByIssuePageIdsAsync(IEnumerable<Guid> issuePageIds, CancellationToken cancellationToken = default)
        {
            // Removing duplicates first means each page id appears only once across all batches.
            var ids = issuePageIds
                .Distinct()
                .ToArray();

            if(ids.Length == 0)
            {
                return;
            }

            int offset = 0;

            // Ids are deleted in slices of 1000, so each command's parameter list stays bounded.
            // For example, 2500 ids run three DELETEs of 1000, 1000 and 500. The batches are
            // awaited one after another. If a later batch fails, the earlier ones stay deleted.
            while (offset < ids.Length)
            {
                const string paramName = "issuePageId";
                var batch = ids.Skip(offset).Take(1000);
                // The paramName argument is passed to set how the generated parameters are named
                // for the IssuePageId IN list.
                var sqlWhereIn = RepositoryBase.BuildSqlWhereIn(nameof(IssuePageContentIssue.IssuePageId), batch, out var parameters, paramName);

                var sql = $"DELETE FROM {TableName} WHERE {sqlWhereIn}";
                var dataParameters = RepositoryBase.BuildDbParameters(parameters);

                await DbExecutor.ExecuteNonQueryAsync(sql, CommandType.Text, dataParameters, cancellationToken);
                
                offset += 1000;
            }
        }

        public Task UpdateByContentIssueId(
            Guid contentIssueId,
            bool isResolved,
            CancellationToken cancellationToken = default)
        {
            // This marks every page link of one content issue as resolved or unresolved. The
            // dictionary keys below match the @IsResolved and @ContentIssueId placeholders,
            // because both come from the same nameof values.
            var builder = new StringBuilder("UPDATE " + TableName + " ");
            builder.AppendLine($"SET [{nameof(IssuePageContentIssue.IsResolved)}] = @IsResolved");
            builder.AppendLine($"WHERE [{nameof(IssuePageContentIssue.ContentIssueId)}] = @ContentIssueId ");

            var parameters = new Dictionary<string, object>
            {
                { nameof(IssuePageContentIssue.IsResolved), isResolved },
                { nameof(IssuePageContentIssue.ContentIssueId), contentIssueId }
            };

            var sql = builder.ToString();
            var dataParameters = RepositoryBase.BuildDbParameters(parameters);

            return DbExecutor.ExecuteNonQueryAsync(
                sql,
                CommandType.Text,
                dataParameters,
                cancellationToken);
        }

        public Task UpdateSameTargetsAsync(
            int targetContentId,
            string targetPropertyName,
            string language,
            bool isResolved,
            CancellationToken cancellationToken = default)
        {
            // This updates the links of all content issues that share the given target content id,
            // property name and owner language. For example, resolving content 42, property
            // "Body", language "en" affects every page link to such an issue.
            var builder = new StringBuilder("UPDATE ipci ");
            builder.AppendLine($"SET [{nameof(IssuePageContentIssue.IsResolved)}] = @{nameof(IssuePageContentIssue.IsResolved)}");
            builder.AppendLine($"FROM {TableName} ipci ");
            builder.AppendLine($"JOIN tblDorvatixAiToolsContentIssue c ON ipci.[{nameof(IssuePageContentIssue.ContentIssueId)}] = c.[{nameof(ContentIssue.Id)}] ");
            builder.AppendLine($"WHERE c.[{nameof(ContentIssue.TargetContentId)}] = @{nameof(ContentIssue.TargetContentId)} ");
            builder.AppendLine($"AND c.[{nameof(ContentIssue.TargetPropertyName)}] = @{nameof(ContentIssue.TargetPropertyName)} ");
            builder.AppendLine($"AND c.[{nameof(ContentIssue.OwnerContentLanguage)}] = @{nameof(ContentIssue.OwnerContentLanguage)} ");
            // Only EditorialGuidelinesConsistency issues are matched. The enum value is written
            // into the SQL as an integer literal instead of a parameter.
            builder.AppendLine($"AND c.[{nameof(ContentIssue.ContentIssueType)}] = {(int)ContentIssueType.EditorialGuidelinesConsistency} ");

            var parameters = new Dictionary<string, object>
            {
                { nameof(IssuePageContentIssue.IsResolved), isResolved },
                { nameof(ContentIssue.TargetContentId), targetContentId },
                { nameof(ContentIssue.TargetPropertyName), targetPropertyName },
                { nameof(ContentIssue.OwnerContentLanguage), language }
            };

            var sql = builder.ToString();
            var dataParameters = RepositoryBase.BuildDbParameters(parameters);

            return DbExecutor.ExecuteNonQueryAsync(
                sql,
                CommandType.Text,
                dataParameters,
                cancellationToken);
        }
    }
}
