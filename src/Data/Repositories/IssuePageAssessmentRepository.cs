/*
 * Reads and writes per-page assessment rows, always joined to their issue page rows, for one page,
 * a set of pages, or every page of a site profile. All three reads share one helper that runs the
 * query and maps each returned row to an entity. Marking pages as scanned goes through a batched
 * MERGE that resolves content references to page ids inside SQL and creates missing assessment
 * rows. Updates and inserts first normalize the score history, and updates report 1 or 0 from the
 * SQL itself, using a local transaction when the caller supplies none.
 */
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories
{
    internal class IssuePageAssessmentRepository : Repository<IssuePageAssessment>, IIssuePageAssessmentRepository
    {
        public IssuePageAssessmentRepository(IDbExecutor dbExecutor) : base(dbExecutor)
        {
        }

        public override string TableName => IssuePageAssessment.TableName;

        /// <summary>
        /// The inner join skips assessments whose page row no longer exists; with TOP 1 and
        /// FirstOrDefault the result is null when nothing matches.
        /// </summary>
        public async Task<IssuePageAssessment> GetByIssuePageIdAsync(Guid issuePageId, CancellationToken cancellationToken = default)
        {
            var sql = $@"
SELECT TOP 1 assessment.*
FROM {IssuePageAssessment.TableName} assessment
INNER JOIN {IssuePage.TableName} page
    ON page.{nameof(IssuePage.Id)} = assessment.{nameof(IssuePageAssessment.IssuePageId)}
WHERE assessment.{nameof(IssuePageAssessment.IssuePageId)} = @{nameof(issuePageId)}";

            var parameters = new Dictionary<string, object>
            {
                [nameof(issuePageId)] = issuePageId
            };

            var assessments = await GetManyWithIssuePageModifiedDateAsync(sql, parameters, cancellationToken);
            return assessments.FirstOrDefault();
        }

        public async Task<List<IssuePageAssessment>> GetByIssuePageIdsAsync(
            IEnumerable<Guid> issuePageIds,
            CancellationToken cancellationToken = default)
        {
            // Empty ids are dropped and duplicates removed so each id appears once in the IN list;
            // if nothing is left, an empty list is returned and no query runs.
            var ids = issuePageIds
                .Where(x => x != Guid.Empty)
                .Distinct()
                .ToArray();

            if (ids.Length == 0)
                return new List<IssuePageAssessment>();

            // Builds the IN condition for the assessment's page id and hands back the parameter
            // dictionary that the query below must be run with.
            var whereIn = BuildSqlWhereIn(
                $"assessment.{nameof(IssuePageAssessment.IssuePageId)}",
                ids,
                out var parameters,
                "issuePageId");

            var sql = $@"
SELECT assessment.*
FROM {IssuePageAssessment.TableName} assessment
INNER JOIN {IssuePage.TableName} page
    ON page.{nameof(IssuePage.Id)} = assessment.{nameof(IssuePageAssessment.IssuePageId)}
WHERE {whereIn}";

            return await GetManyWithIssuePageModifiedDateAsync(sql, parameters, cancellationToken);
        }

        public Task<List<IssuePageAssessment>> GetBySiteProfileAsync(Guid siteProfileId, CancellationToken cancellationToken = default)
        {
            // Filters on the page's site profile rather than on the assessment, so the result is
            // only assessments whose page belongs to that profile.
            var sql = $@"
SELECT assessment.*
FROM {IssuePageAssessment.TableName} assessment
INNER JOIN {IssuePage.TableName} page
    ON page.{nameof(IssuePage.Id)} = assessment.{nameof(IssuePageAssessment.IssuePageId)}
WHERE page.{nameof(IssuePage.SiteProfileId)} = @{nameof(siteProfileId)}";

            var parameters = new Dictionary<string, object>
            {
                [nameof(siteProfileId)] = siteProfileId
            };

            return GetManyWithIssuePageModifiedDateAsync(sql, parameters, cancellationToken);
        }

        public async Task SaveScannedAsync(
            Guid siteProfileId,
            IEnumerable<ContentReference> contentReferences,
            AssessmentType assessmentType,
            DateTimeOffset scanned,
            CancellationToken cancellationToken = default)
        {
            // Versions are stripped and duplicates removed ignoring version, so two versions of
            // one content item give one VALUES row; otherwise the MERGE source could hold the same
            // page id twice, and SQL Server rejects a MERGE that updates one target row more than
            // once.
            var references = contentReferences
                .Select(x => x.ToReferenceWithoutVersion())
                .Distinct(ContentReferenceComparer.IgnoreVersion)
                .ToList();

            if (references.Count == 0)
                return;

            // Resolved before any SQL is built, so an unsupported assessment type throws before
            // anything is written.
            var scannedColumn = GetScannedColumn(assessmentType);

            // Two parameters per reference; keeps each command below the SQL Server limit of 2100 parameters.
            const int batchSize = 1000;

            // For example, 2500 references run as three commands with offsets 0, 1000 and 2000,
            // covering 1000, 1000 and 500 references.
            for (var offset = 0; offset < references.Count; offset += batchSize)
            {
                // A fresh dictionary per batch; the site profile and scan time parameters are
                // repeated in every command.
                var parameters = new Dictionary<string, object>
                {
                    [nameof(siteProfileId)] = siteProfileId,
                    ["scanned"] = scanned
                };

                var valuesClauses = new List<string>();
                var end = Math.Min(offset + batchSize, references.Count);

                for (var i = offset; i < end; i++)
                {
                    var reference = references[i];
                    // Names use the overall index, so the second batch starts at contentId1000;
                    // names only need to be unique within one command.
                    var contentIdParameter = $"contentId{i}";
                    var providerNameParameter = $"providerName{i}";

                    parameters[contentIdParameter] = reference.ID;
                    parameters[providerNameParameter] = reference.ProviderName;

                    valuesClauses.Add(
                        $"(@{contentIdParameter}, @{providerNameParameter})");
                }

                // References with no page of this site profile fall out at the inner join and get
                // no row; ISNULL makes a null provider name match an empty one. A matched row
                // changes only the one scanned column; a new row gets only the page id and that
                // column.
                var sql = $@"
MERGE {TableName} AS target
USING (
    SELECT page.{nameof(IssuePage.Id)} AS {nameof(IssuePageAssessment.IssuePageId)}
    FROM (VALUES
        {string.Join("," + Environment.NewLine, valuesClauses)}
    ) AS source (
        {nameof(IssuePage.ContentReferenceId)},
        {nameof(IssuePage.ProviderName)}
    )
    INNER JOIN {IssuePage.TableName} page
        ON page.{nameof(IssuePage.SiteProfileId)} = @{nameof(siteProfileId)}
        AND page.{nameof(IssuePage.ContentReferenceId)} = source.{nameof(IssuePage.ContentReferenceId)}
        AND ISNULL(page.{nameof(IssuePage.ProviderName)}, '') =
            ISNULL(source.{nameof(IssuePage.ProviderName)}, '')
) AS source
ON target.{nameof(IssuePageAssessment.IssuePageId)} = source.{nameof(IssuePageAssessment.IssuePageId)}
WHEN MATCHED THEN
    UPDATE SET
        target.{scannedColumn} = @{"scanned"}
WHEN NOT MATCHED THEN
    INSERT (
        {nameof(IssuePageAssessment.IssuePageId)},
        {scannedColumn}
    )
    VALUES (
        source.{nameof(IssuePageAssessment.IssuePageId)},
        @{"scanned"}
    );";

                // Each batch is its own command with no shared transaction, so a failure in a
                // later batch leaves earlier batches written.
                await ExecuteNonQueryAsync(sql, BuildDbParameters(parameters), cancellationToken);
            }
        }

        public async Task<int> UpdateByIdAsync(
            IssuePageAssessment entity,
            DbTransaction transaction = null,
            CancellationToken cancellationToken = default)
        {
            // Normalizes the caller's entity in place, so the object keeps the null value after
            // the call.
            entity.ScoreHistory = NormalizeScoreHistory(entity.ScoreHistory);

            // The row must match both Id and IssuePageId, so a mismatched pair updates nothing and
            // yields 0. @@ROWCOUNT is read right after the UPDATE, and RETURN stops the batch so
            // exactly one scalar comes back.
            var sql = $@"
UPDATE {TableName}
SET {nameof(IssuePageAssessment.ScoreHistory)} = @{nameof(IssuePageAssessment.ScoreHistory)},
    {nameof(IssuePageAssessment.SeoScanned)} = @{nameof(IssuePageAssessment.SeoScanned)},
    {nameof(IssuePageAssessment.SecurityScanned)} = @{nameof(IssuePageAssessment.SecurityScanned)},
    {nameof(IssuePageAssessment.AccessibilityScanned)} = @{nameof(IssuePageAssessment.AccessibilityScanned)},
    {nameof(IssuePageAssessment.PerformanceScanned)} = @{nameof(IssuePageAssessment.PerformanceScanned)},
    {nameof(IssuePageAssessment.SearchScanned)} = @{nameof(IssuePageAssessment.SearchScanned)}
WHERE {nameof(IssuePageAssessment.Id)} = @{nameof(IssuePageAssessment.Id)}
AND {nameof(IssuePageAssessment.IssuePageId)} = @{nameof(IssuePageAssessment.IssuePageId)};

IF @@ROWCOUNT = 0
BEGIN
    SELECT CAST(0 AS int);
    RETURN;
END;

SELECT CAST(1 AS int);";

            var parameters = new Dictionary<string, object>
            {
                [nameof(IssuePageAssessment.Id)] = entity.Id,
                [nameof(IssuePageAssessment.IssuePageId)] = entity.IssuePageId,
                [nameof(IssuePageAssessment.ScoreHistory)] = entity.ScoreHistory,
                [nameof(IssuePageAssessment.SeoScanned)] = entity.SeoScanned,
                [nameof(IssuePageAssessment.SecurityScanned)] = entity.SecurityScanned,
                [nameof(IssuePageAssessment.AccessibilityScanned)] = entity.AccessibilityScanned,
                [nameof(IssuePageAssessment.PerformanceScanned)] = entity.PerformanceScanned,
                [nameof(IssuePageAssessment.SearchScanned)] = entity.SearchScanned
            };
            
            // Returns 1 when the row was updated, 0 when no row matched.
            return await ExecuteUpdateAsync(sql, parameters, transaction, cancellationToken);
        }

        /// <summary>
        /// Normalizes the score history before handing the entity to the base insert, with no
        /// columns excluded.
        /// </summary>
        public override Task<Guid> InsertAsync(
            IssuePageAssessment entity,
            bool autoGenerateId = true,
            CancellationToken cancellationToken = default)
        {
            entity.ScoreHistory = NormalizeScoreHistory(entity.ScoreHistory);

            return base.InsertAsync(
                entity,
                autoGenerateId,
                exceptColumns: null,
                cancellationToken);
        }

        /// <summary>
        /// Normalizes on its own because it calls the five-argument insert directly and never
        /// passes through the override above.
        /// </summary>
        public Task<Guid> InsertAsync(
            IssuePageAssessment entity,
            bool autoGenerateId,
            DbTransaction transaction,
            CancellationToken cancellationToken = default)
        {
            entity.ScoreHistory = NormalizeScoreHistory(entity.ScoreHistory);

            return InsertAsync(
                entity,
                autoGenerateId,
                transaction,
                exceptColumns: null,
                cancellationToken);
        }

        /// <summary>
        /// With a caller's transaction the command joins it and commit or rollback is left to the
        /// caller; otherwise a connection and transaction are opened here just for this statement.
        /// </summary>
        private async Task<int> ExecuteUpdateAsync(
            string sql,
            Dictionary<string, object> parameters,
            DbTransaction transaction,
            CancellationToken cancellationToken)
        {
            if (transaction != null)
            {
                using var command = DbExecutor.CreateCommand(
                    sql,
                    CommandType.Text,
                    transaction,
                    BuildDbParameters(parameters));

                var updatedRows = await command.ExecuteScalarAsync(cancellationToken);
                // A null scalar counts as 0 updated rows.
                return updatedRows == null ? 0 : Convert.ToInt32(updatedRows);
            }

            // The local path owns its connection and transaction, and both are disposed when the
            // method returns.
            using var connection = DbExecutor.CreateConnection();
            await connection.OpenAsync(cancellationToken);

            using var localTransaction = connection.BeginTransaction();

            try
            {
                using var command = DbExecutor.CreateCommand(
                    sql,
                    CommandType.Text,
                    localTransaction,
                    BuildDbParameters(parameters));

                var updatedRows = await command.ExecuteScalarAsync(cancellationToken);
                var rowCount = updatedRows == null ? 0 : Convert.ToInt32(updatedRows);

                // Commits only when a row changed; with 0 rows there is nothing to keep, so the
                // transaction is rolled back.
                if (rowCount > 0)
                    localTransaction.Commit();
                else
                    localTransaction.Rollback();

                return rowCount;
            }
            catch
            {
                // Rolls back on any failure, then rethrows the original exception unchanged.
                localTransaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Runs the query, maps each row through MapToObject and returns the entities in row order;
        /// an empty result gives an empty list.
        /// </summary>
        private async Task<List<IssuePageAssessment>> GetManyWithIssuePageModifiedDateAsync(
            string sql,
            Dictionary<string, object> parameters,
            CancellationToken cancellationToken)
        {
            var dataTable = await DbExecutor.ExecuteQueryAsync(
                sql,
                CommandType.Text,
                BuildDbParameters(parameters),
                cancellationToken);

            // Capacity is set to the row count so the list never grows while rows are added.
            var assessments = new List<IssuePageAssessment>(dataTable.Rows.Count);
            foreach (DataRow row in dataTable.Rows)
            {
                var assessment = MapToObject<IssuePageAssessment>(row);
                assessments.Add(assessment);
            }

            return assessments;
        }

        /// <summary>
        /// Treats blank text and an empty object as no history: "  {} " and "" give null, while any
        /// other value, such as "{\"a\":1}", is stored exactly as passed, without trimming.
        /// </summary>
        private static string NormalizeScoreHistory(string scoreHistory)
        {
            return string.IsNullOrWhiteSpace(scoreHistory) || string.Equals(scoreHistory.Trim(), "{}", StringComparison.Ordinal)
                ? null
                : scoreHistory;
        }

        /// <summary>
        /// The returned name is placed straight into the MERGE text, so only these five fixed
        /// column names can reach it; any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        internal static string GetScannedColumn(AssessmentType assessmentType)
        {
            switch (assessmentType)
            {
                case AssessmentType.Seo:
                    return nameof(IssuePageAssessment.SeoScanned);
                case AssessmentType.Security:
                    return nameof(IssuePageAssessment.SecurityScanned);
                case AssessmentType.Accessibility:
                    return nameof(IssuePageAssessment.AccessibilityScanned);
                case AssessmentType.Performance:
                    return nameof(IssuePageAssessment.PerformanceScanned);
                case AssessmentType.Search:
                    return nameof(IssuePageAssessment.SearchScanned);
                default:
                    throw new ArgumentOutOfRangeException(nameof(assessmentType), assessmentType, null);
            }
        }
    }
}
