/*
 * Reads and deletes the stored results of website quality checks, where each row belongs to a site
 * profile and an assessment type and is either a site-level result (IssuePageId is NULL) or a
 * result for one assessed page. Queries join those rows to the assessed-page table, the
 * site-profile table and the per-page table that records when each assessment type was last
 * scanned. Several queries keep only page rows that sort first by Id descending within their site
 * profile, language, content reference and provider group. Site-wide reads use site-level rows for
 * a site and type when any exist, and fall back to page rows otherwise. Scores are always Score
 * over MaxScore times 100, with a zero MaxScore giving 0. Deletes can remove rows by page, by
 * site-level rows of a site, or by whole site profiles, and some of them take a caller's
 * transaction.
 */
using System.Data.Common;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Tvp;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using AssessmentPageEntity = Dorvatix.CMS.AiAssistant.Data.Entities.IssuePage;
using AssessmentPageAssessment = Dorvatix.CMS.AiAssistant.Data.Entities.IssuePageAssessment;
using SiteCategory = Dorvatix.CMS.AiAssistant.Data.Types.SiteProfileCategory;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

/// <summary>
/// Repository for check-result rows; the generic base supplies the raw SQL, projection, paging and
/// delete helpers used below, and every query here goes through them with named parameters.
/// </summary>
internal class AssessmentCheckResultRepository : Repository<AssessmentCheckResult>, IAssessmentCheckResultRepository
{
    public AssessmentCheckResultRepository(IDbExecutor dbExecutor) : base(dbExecutor)
    {
    }

    /// <summary>
    /// Name of the check-result table, interpolated into most queries below;
    /// DeleteByIssuePageIdsAsync and DeleteSiteResultsAsync spell the same name out literally, so a
    /// rename must touch those SQL strings too.
    /// </summary>
    public override string TableName => "tblDorvatixAiToolsAssessmentCheckResult";

    /// <summary>
    /// Returns every check-result row, of any assessment type and site, whose IssuePageId is in the
    /// given set; site-level rows never match because their IssuePageId is NULL.
    /// </summary>
    public Task<List<AssessmentCheckResult>> GetByIssuePageIdsAsync(IEnumerable<Guid> issuePageIds, CancellationToken cancellationToken = default)
    {
        // Duplicates are removed first so the IN list gets one parameter per distinct id; an empty
        // set returns an empty list without touching the database, which also avoids building an
        // empty IN clause.
        var ids = issuePageIds.Distinct().ToArray();
        if (ids.Length == 0)
            return Task.FromResult(new List<AssessmentCheckResult>());

        // The where fragment and its parameter dictionary are built together, so the dictionary
        // passed below must be this one for the placeholders in the fragment to resolve.
        var sqlWhere = BuildSqlWhereIn("cr.IssuePageId", ids, out var parameters);
        var sql = $"""

                   SELECT cr.*
                   FROM {TableName} cr
                   WHERE {sqlWhere}
                   """;
        return GetManyRawSqlAsync(sql, parameters, cancellationToken);
    }

    /// <summary>
    /// Deletes the results of one assessment type for the given pages, leaving other types and all
    /// site-level rows in place; the transaction is passed through so the delete can share a unit
    /// of work with other writes.
    /// </summary>
    public Task DeleteByIssuePageIdsAsync(
        IEnumerable<Guid> issuePageIds,
        AssessmentType assessmentType,
        DbTransaction? transaction = null,
        CancellationToken cancellationToken = default)
    {
        // An empty id set returns a completed task, so no statement is sent.
        var ids = issuePageIds.Distinct().ToArray();
        if (ids.Length == 0)
            return Task.CompletedTask;

        // The ids arrive as a table-valued parameter and are joined rather than listed, so the
        // statement text stays the same however many ids there are; NULL IssuePageId rows never
        // satisfy the join.
        const string sql = """

                           DELETE checkResults
                           FROM tblDorvatixAiToolsAssessmentCheckResult checkResults
                           INNER JOIN @issuePageIds issuePageIds
                           ON issuePageIds.ID = checkResults.IssuePageId
                           WHERE checkResults.AssessmentType = @assessmentType
                           """;

        // The enum is stored as its integer value, so it is cast before binding; the TVP key must
        // match the @issuePageIds name in the SQL.
        var parameters = BuildDbParameters(new Dictionary<string, object>
        {
            ["issuePageIds"] = GuidParameterTable.CreateTvpDataTable(ids),
            ["assessmentType"] = (int)assessmentType
        });

        return ExecuteNonQueryAsync(sql, transaction, parameters, cancellationToken);
    }

    /// <summary>
    /// Deletes only the site-level rows (IssuePageId IS NULL) of one site profile and one
    /// assessment type; page-level rows of the same site stay, so page results and site results can
    /// be replaced independently.
    /// </summary>
    public Task DeleteSiteResultsAsync(
        Guid siteProfileId,
        AssessmentType assessmentType,
        DbTransaction? transaction = null,
        CancellationToken cancellationToken = default)
    {
        const string sql = """

                           DELETE FROM tblDorvatixAiToolsAssessmentCheckResult
                           WHERE SiteProfileId = @siteProfileId
                           AND IssuePageId IS NULL
                           AND AssessmentType = @assessmentType
                           """;

        var parameters = BuildDbParameters(new Dictionary<string, object>
        {
            ["siteProfileId"] = siteProfileId,
            ["assessmentType"] = (int)assessmentType
        });

        return ExecuteNonQueryAsync(sql, transaction, parameters, cancellationToken);
    }

    /// <summary>
    /// Returns a site profile's results, optionally limited to some assessment types; a null or
    /// empty type list means no type filter at all.
    /// </summary>
    public Task<List<AssessmentCheckResult>> GetSiteResultsAsync(
        Guid siteProfileId,
        IEnumerable<AssessmentType>? assessmentTypes,
        CancellationToken cancellationToken = default)
    {
        var whereClauses = new List<string> { "cr.SiteProfileId = @siteProfileId" };
        // Types are converted to their integers and de-duplicated, e.g. [Seo, Seo, Security]
        // becomes two values and so two IN parameters.
        var typeValues = assessmentTypes?.Select(x => (int)x).Distinct().ToArray();
        Dictionary<string, object> parameters;

        // BuildSqlWhereIn creates the parameter dictionary through its out argument; without a
        // type filter an empty dictionary is created instead, so the site id can be added in
        // either case.
        if (typeValues is { Length: > 0 })
        {
            var sqlWhere = BuildSqlWhereIn("cr.AssessmentType", typeValues, out parameters);
            whereClauses.Add(sqlWhere.ToString());
        }
        else
        {
            parameters = new Dictionary<string, object>();
        }

        // Added after the IN parameters so it lands in the same dictionary; the key must not
        // collide with the names BuildSqlWhereIn generates.
        parameters["siteProfileId"] = siteProfileId;

        // A row is returned if it is site-level, or if it is a page row for a page that ranks
        // first in its group and no site-level row exists for the same site and type; so for each
        // type the caller gets either the site-level set or the current page set, never both.
        var sql = $"""

                   WITH latestIssuePages AS (
                       SELECT
                           ap.{nameof(AssessmentPageEntity.Id)},
                           ROW_NUMBER() OVER (
                               PARTITION BY ap.{nameof(AssessmentPageEntity.SiteProfileId)}, ap.{nameof(AssessmentPageEntity.Language)}, ap.{nameof(AssessmentPageEntity.ContentReferenceId)}, ap.{nameof(AssessmentPageEntity.ProviderName)}
                               ORDER BY ap.{nameof(AssessmentPageEntity.Id)} DESC
                           ) AS RowNumber
                       FROM {AssessmentPageEntity.TableName} ap
                   )
                   SELECT cr.*
                   FROM {TableName} cr
                   WHERE {string.Join(" AND ", whereClauses)}
                   AND (
                       cr.{nameof(AssessmentCheckResult.IssuePageId)} IS NULL
                       OR (
                           NOT EXISTS (
                               SELECT 1
                               FROM {TableName} siteResults
                               WHERE siteResults.{nameof(AssessmentCheckResult.SiteProfileId)} = cr.{nameof(AssessmentCheckResult.SiteProfileId)}
                               AND siteResults.{nameof(AssessmentCheckResult.AssessmentType)} = cr.{nameof(AssessmentCheckResult.AssessmentType)}
                               AND siteResults.{nameof(AssessmentCheckResult.IssuePageId)} IS NULL
                           )
                           AND EXISTS (
                               SELECT 1
                               FROM latestIssuePages latest
                               WHERE latest.{nameof(AssessmentPageEntity.Id)} = cr.{nameof(AssessmentCheckResult.IssuePageId)}
                               AND latest.RowNumber = 1
                           )
                       )
                   )
                   """;
        return GetManyRawSqlAsync(sql, parameters, cancellationToken);
    }

    /// <summary>
    /// Produces one score per site profile and assessment type, for every Assessment-category
    /// profile that matches the optional site and language filters, including profiles with no
    /// stored results.
    /// </summary>
    public Task<List<AssessmentScoreProjected>> GetSiteScoresAsync(
        Guid? siteDefinitionId,
        string? language,
        IEnumerable<AssessmentType>? assessmentTypes,
        CancellationToken cancellationToken = default)
    {
        // A null type list means every AssessmentType value; a non-null but empty list yields no
        // values and returns an empty list before any SQL is built.
        var assessmentTypeValues = (assessmentTypes?.Select(x => (int)x).Distinct() ??
            [.. Enum.GetValues<AssessmentType>().Select(x => (int)x)]).ToArray();
        if (assessmentTypeValues.Length == 0)
            return Task.FromResult(new List<AssessmentScoreProjected>());

        // Only profiles of the Assessment category are scored; the site and language filters are
        // appended only when given, and a blank language means no language filter.
        var whereClauses = new List<string> { "sp.Category = @Assessment" };
        var parameters = new Dictionary<string, object>
        {
            ["Assessment"] = (int)SiteCategory.Assessment
        };
        if (siteDefinitionId.HasValue)
        {
            whereClauses.Add("sp.SiteDefinitionId = @siteDefinitionId");
            parameters["siteDefinitionId"] = siteDefinitionId.Value;
        }

        if (!string.IsNullOrWhiteSpace(language))
        {
            whereClauses.Add("sp.Language = @language");
            parameters["language"] = language;
        }

        // Each type becomes its own parameter inside a VALUES row constructor, e.g. two types give
        // "(@assessmentType0), (@assessmentType1)", which the query turns into a one-column table
        // to cross join with the profiles.
        var assessmentTypeParamRefs = string.Join(", ",
            assessmentTypeValues.Select((assessmentType, index) =>
            {
                var parameterName = $"assessmentType{index}";
                parameters[parameterName] = assessmentType;
                return $"(@{parameterName})";
            }));

        // Picks the scanned-time column that belongs to the row's assessment type; an integer not
        // listed here yields NULL, which the query reads as not scanned.
        var scannedColumnSelect = $"""
                                   CASE assessmentTypes.{nameof(AssessmentCheckResult.AssessmentType)}
                                       WHEN {(int)AssessmentType.Seo} THEN assessment.{nameof(AssessmentPageAssessment.SeoScanned)}
                                       WHEN {(int)AssessmentType.Security} THEN assessment.{nameof(AssessmentPageAssessment.SecurityScanned)}
                                       WHEN {(int)AssessmentType.Accessibility} THEN assessment.{nameof(AssessmentPageAssessment.AccessibilityScanned)}
                                       WHEN {(int)AssessmentType.Performance} THEN assessment.{nameof(AssessmentPageAssessment.PerformanceScanned)}
                                       WHEN {(int)AssessmentType.Search} THEN assessment.{nameof(AssessmentPageAssessment.SearchScanned)}
                                   END
                                   """;

        // siteScores sums site-level rows per profile and type, pageScores sums page rows of
        // first-ranked pages, and selectedScores takes site sums where present and page sums only
        // where no site sum exists, so each profile and type has at most one selected row; MAX in
        // the final CASE therefore just reads that row. With no row the score is NULL if no page
        // of the profile has a scan time for the type, otherwise the full
        // SiteScoreConstants.MaxScore; a zero MaxScore gives 0, and e.g. Score 45 over MaxScore 60
        // gives ROUND(75.0) = 75.
        var sql = $"""

                   WITH AssessmentTypes({nameof(AssessmentCheckResult.AssessmentType)}) AS (
                       SELECT assessmentTypeValues.{nameof(AssessmentCheckResult.AssessmentType)}
                       FROM (VALUES {assessmentTypeParamRefs}) assessmentTypeValues({nameof(AssessmentCheckResult.AssessmentType)})
                   ), latestIssuePages AS (
                       SELECT
                           ap.{nameof(AssessmentPageEntity.Id)},
                           ROW_NUMBER() OVER (
                               PARTITION BY ap.{nameof(AssessmentPageEntity.SiteProfileId)}, ap.{nameof(AssessmentPageEntity.Language)}, ap.{nameof(AssessmentPageEntity.ContentReferenceId)}, ap.{nameof(AssessmentPageEntity.ProviderName)}
                               ORDER BY ap.{nameof(AssessmentPageEntity.Id)} DESC
                           ) AS RowNumber
                       FROM {AssessmentPageEntity.TableName} ap
                   ), siteScores AS (
                       SELECT
                           cr.{nameof(AssessmentCheckResult.SiteProfileId)},
                           cr.{nameof(AssessmentCheckResult.AssessmentType)},
                           SUM(CAST(cr.{nameof(AssessmentCheckResult.Score)} AS float)) AS Score,
                           SUM(CAST(cr.{nameof(AssessmentCheckResult.MaxScore)} AS float)) AS MaxScore
                       FROM {TableName} cr
                       WHERE cr.{nameof(AssessmentCheckResult.IssuePageId)} IS NULL
                       GROUP BY cr.{nameof(AssessmentCheckResult.SiteProfileId)}, cr.{nameof(AssessmentCheckResult.AssessmentType)}
                   ), pageScores AS (
                       SELECT
                           cr.{nameof(AssessmentCheckResult.SiteProfileId)},
                           cr.{nameof(AssessmentCheckResult.AssessmentType)},
                           SUM(CAST(cr.{nameof(AssessmentCheckResult.Score)} AS float)) AS Score,
                           SUM(CAST(cr.{nameof(AssessmentCheckResult.MaxScore)} AS float)) AS MaxScore
                       FROM {TableName} cr
                       INNER JOIN latestIssuePages latest
                       ON latest.{nameof(AssessmentPageEntity.Id)} = cr.{nameof(AssessmentCheckResult.IssuePageId)}
                       AND latest.RowNumber = 1
                       WHERE cr.{nameof(AssessmentCheckResult.IssuePageId)} IS NOT NULL
                       GROUP BY cr.{nameof(AssessmentCheckResult.SiteProfileId)}, cr.{nameof(AssessmentCheckResult.AssessmentType)}
                   ), selectedScores AS (
                       SELECT
                           siteScores.{nameof(AssessmentCheckResult.SiteProfileId)},
                           siteScores.{nameof(AssessmentCheckResult.AssessmentType)},
                           siteScores.Score,
                           siteScores.MaxScore
                       FROM siteScores
                       UNION ALL
                       SELECT
                           pageScores.{nameof(AssessmentCheckResult.SiteProfileId)},
                           pageScores.{nameof(AssessmentCheckResult.AssessmentType)},
                           pageScores.Score,
                           pageScores.MaxScore
                       FROM pageScores
                       WHERE NOT EXISTS (
                           SELECT 1
                           FROM siteScores
                           WHERE siteScores.{nameof(AssessmentCheckResult.SiteProfileId)} = pageScores.{nameof(AssessmentCheckResult.SiteProfileId)}
                           AND siteScores.{nameof(AssessmentCheckResult.AssessmentType)} = pageScores.{nameof(AssessmentCheckResult.AssessmentType)}
                       )
                   )
                   SELECT
                       sp.{nameof(SiteProfile.Id)} AS {nameof(AssessmentScoreProjected.SiteProfileId)},
                       sp.{nameof(SiteProfile.SiteDefinitionId)} AS {nameof(AssessmentScoreProjected.SiteDefinitionId)},
                       sp.{nameof(SiteProfile.Language)} AS {nameof(AssessmentScoreProjected.Language)},
                       assessmentTypes.{nameof(AssessmentCheckResult.AssessmentType)} AS {nameof(AssessmentScoreProjected.AssessmentType)},
                       CASE
                           WHEN COUNT(cr.{nameof(AssessmentCheckResult.SiteProfileId)}) = 0
                               AND NOT EXISTS (
                                   SELECT 1
                                   FROM {AssessmentPageEntity.TableName} ap
                                   INNER JOIN {AssessmentPageAssessment.TableName} assessment
                                   ON assessment.{nameof(AssessmentPageAssessment.IssuePageId)} = ap.{nameof(AssessmentPageEntity.Id)}
                                   WHERE ap.{nameof(AssessmentPageEntity.SiteProfileId)} = sp.{nameof(SiteProfile.Id)}
                                   AND {scannedColumnSelect} IS NOT NULL
                               ) THEN NULL
                           WHEN COUNT(cr.{nameof(AssessmentCheckResult.SiteProfileId)}) = 0 THEN {(int)SiteScoreConstants.MaxScore}
                           WHEN COALESCE(MAX(cr.{nameof(AssessmentCheckResult.MaxScore)}), 0) = 0 THEN 0
                           ELSE CAST(ROUND(MAX(cr.Score) / MAX(cr.MaxScore) * 100, 0) AS int)
                       END AS {nameof(AssessmentScoreProjected.Score)}
                   FROM {SiteProfile.TableName} sp
                   CROSS JOIN AssessmentTypes assessmentTypes
                   LEFT JOIN selectedScores cr
                   ON cr.{nameof(AssessmentCheckResult.SiteProfileId)} = sp.{nameof(SiteProfile.Id)}
                   AND cr.{nameof(AssessmentCheckResult.AssessmentType)} = assessmentTypes.{nameof(AssessmentCheckResult.AssessmentType)}
                   WHERE {string.Join(" AND ", whereClauses)}
                   GROUP BY sp.{nameof(SiteProfile.Id)}, sp.{nameof(SiteProfile.SiteDefinitionId)}, sp.{nameof(SiteProfile.Language)}, assessmentTypes.{nameof(AssessmentCheckResult.AssessmentType)}
                   """;

        return ProjectManyAsync<AssessmentScoreProjected>(sql, parameters, cancellationToken);
    }

    /// <summary>
    /// Counts non-passing results per issue checker for one site definition, language and
    /// assessment type, split into site-level and page-level counts.
    /// </summary>
    public Task<List<AssessmentIssueCountProjected>> GetIssueCountsAsync(
        Guid siteDefinitionId,
        string language,
        AssessmentType assessmentType,
        CancellationToken cancellationToken = default)
    {
        var parameters = new Dictionary<string, object>
        {
            ["siteDefinitionId"] = siteDefinitionId,
            ["language"] = language,
            ["assessmentType"] = (int)assessmentType,
            ["Assessment"] = (int)SiteCategory.Assessment,
            ["Pass"] = (int)AssessmentSeverity.Pass
        };

        // Page rows count only when their page ranks first in its group (the LEFT JOIN finds a
        // row), while site-level rows always count; rows without a checker id are dropped. For
        // example a checker with one site-level warning and three page errors on current pages
        // yields two rows: (checker, IsPageIssue 0, 1) and (checker, IsPageIssue 1, 3).
        var sql = $"""

                   WITH latestAssessmentPages AS (
                       SELECT
                           ap.Id,
                           ROW_NUMBER() OVER (
                               PARTITION BY ap.SiteProfileId, ap.Language, ap.ContentReferenceId, ap.ProviderName
                               ORDER BY ap.Id DESC
                           ) AS RowNumber
                       FROM {AssessmentPageEntity.TableName} ap
                   )
                   SELECT
                       cr.IssueCheckerId AS IssueCheckerId,
                       CAST(CASE WHEN cr.IssuePageId IS NULL THEN 0 ELSE 1 END AS bit) AS IsPageIssue,
                       COUNT(*) AS IssueCount
                   FROM {TableName} cr
                   INNER JOIN {SiteProfile.TableName} sp
                   ON sp.Id = cr.SiteProfileId
                   LEFT JOIN latestAssessmentPages latest
                   ON latest.Id = cr.IssuePageId
                   AND latest.RowNumber = 1
                   WHERE sp.SiteDefinitionId = @siteDefinitionId
                   AND sp.Language = @language
                   AND sp.Category = @Assessment
                   AND cr.AssessmentType = @assessmentType
                   AND cr.Severity <> @Pass
                   AND cr.IssueCheckerId IS NOT NULL
                   AND (cr.IssuePageId IS NULL OR latest.Id IS NOT NULL)
                   GROUP BY
                       cr.IssueCheckerId,
                       CASE WHEN cr.IssuePageId IS NULL THEN 0 ELSE 1 END
                   """;

        return ProjectManyAsync<AssessmentIssueCountProjected>(sql, parameters, cancellationToken);
    }

    /// <summary>
    /// For each given checker, counts how many site-level or page groups ended up at each severity,
    /// optionally limited to one site definition, language and severity.
    /// </summary>
    public Task<List<AssessmentCheckerCountProjected>> GetCheckerCountsAsync(
        IEnumerable<Guid> issueCheckerIds,
        Guid? siteDefinitionId,
        string? language,
        AssessmentSeverity? severity,
        CancellationToken cancellationToken = default)
    {
        // An empty or all-duplicate-free-but-empty checker list returns an empty list, since an IN
        // clause with no values cannot be built.
        var checkerIds = issueCheckerIds.Distinct().ToArray();
        if (checkerIds.Length == 0)
        {
            return Task.FromResult(new List<AssessmentCheckerCountProjected>());
        }

        // The "issueCheckerId" prefix names the IN parameters; the fixed keys added next must not
        // clash with the names it produces.
        var sqlWhere = BuildSqlWhereIn("cr.IssueCheckerId", checkerIds, out var parameters, "issueCheckerId");
        var whereClauses = new List<string>
        {
            sqlWhere.ToString(),
            "sp.Category = @Assessment"
        };
        // These keys are referenced as @Pass, @Warning and @Error through nameof on the enum
        // members, so the dictionary keys and the enum member names must stay identical.
        parameters["Assessment"] = (int)SiteCategory.Assessment;
        parameters["Pass"] = (int)AssessmentSeverity.Pass;
        parameters["Warning"] = (int)AssessmentSeverity.Warning;
        parameters["Error"] = (int)AssessmentSeverity.Error;

        if (siteDefinitionId.HasValue)
        {
            whereClauses.Add("sp.SiteDefinitionId = @siteDefinitionId");
            parameters["siteDefinitionId"] = siteDefinitionId.Value;
        }

        if (!string.IsNullOrWhiteSpace(language))
        {
            whereClauses.Add("sp.Language = @language");
            parameters["language"] = language;
        }

        // The severity filter is applied to the grouped rows, not to raw results, so it selects
        // groups by their highest severity value rather than by any single result.
        var severityWhere = string.Empty;
        if (severity.HasValue)
        {
            severityWhere = $"WHERE checkerSeverities.{nameof(AssessmentCheckerCountProjected.Severity)} = @severity";
            parameters["severity"] = (int)severity.Value;
        }

        // checkerSeverities keeps one row per checker, site profile and page, with site-level rows
        // of a profile forming one group through their NULL IssuePageId, and takes the highest
        // Severity integer in each group; the outer query then counts those groups per severity.
        // For example three groups ending at Pass, Warning and Warning give PassPageCount 1,
        // WarningPageCount 2, ErrorPageCount 0.
        var sql = $"""

                   WITH checkerSeverities AS (
                       SELECT
                           cr.{nameof(AssessmentCheckResult.IssueCheckerId)},
                           cr.{nameof(AssessmentCheckResult.SiteProfileId)},
                           cr.{nameof(AssessmentCheckResult.IssuePageId)},
                           MAX(cr.{nameof(AssessmentCheckResult.Severity)}) AS {nameof(AssessmentCheckerCountProjected.Severity)}
                       FROM {TableName} cr
                       INNER JOIN {SiteProfile.TableName} sp
                       ON sp.{nameof(SiteProfile.Id)} = cr.{nameof(AssessmentCheckResult.SiteProfileId)}
                       WHERE {string.Join(" AND ", whereClauses)}
                       GROUP BY
                           cr.{nameof(AssessmentCheckResult.IssueCheckerId)},
                           cr.{nameof(AssessmentCheckResult.SiteProfileId)},
                           cr.{nameof(AssessmentCheckResult.IssuePageId)}
                   )
                   SELECT
                       checkerSeverities.{nameof(AssessmentCheckerCountProjected.IssueCheckerId)} AS {nameof(AssessmentCheckerCountProjected.IssueCheckerId)},
                       COUNT(CASE WHEN checkerSeverities.{nameof(AssessmentCheckerCountProjected.Severity)} = @{nameof(AssessmentSeverity.Pass)} THEN 1 END) AS {nameof(AssessmentCheckerCountProjected.PassPageCount)},
                       COUNT(CASE WHEN checkerSeverities.{nameof(AssessmentCheckerCountProjected.Severity)} = @{nameof(AssessmentSeverity.Warning)} THEN 1 END) AS {nameof(AssessmentCheckerCountProjected.WarningPageCount)},
                       COUNT(CASE WHEN checkerSeverities.{nameof(AssessmentCheckerCountProjected.Severity)} = @{nameof(AssessmentSeverity.Error)} THEN 1 END) AS {nameof(AssessmentCheckerCountProjected.ErrorPageCount)}
                   FROM checkerSeverities
                   {severityWhere}
                   GROUP BY checkerSeverities.{nameof(AssessmentCheckerCountProjected.IssueCheckerId)}
                   """;

        return ProjectManyAsync<AssessmentCheckerCountProjected>(sql, parameters, cancellationToken);
    }

    /// <summary>
    /// Pages a single issue checker reported on, one row per page and assessment type, with page
    /// score and issue counts across all checkers of that type, sorted and paged.
    /// </summary>
    public async Task<(List<IssueCheckerAffectedAssessmentPageProjected> Items, PaginationData Pagination)> PaginateIssueCheckerAffectedPagesAsync(
        Guid siteDefinitionId,
        string language,
        Guid issueCheckerId,
        AssessmentSeverity? severity,
        IEnumerable<EPiServer.Core.ContentReference>? filteredPageReferences,
        string sortBy,
        bool sortDesc,
        int page,
        int itemsPerPage,
        CancellationToken cancellationToken = default)
    {
        // A null filter means all pages, while a supplied but empty filter can match nothing, so
        // it returns an empty page with TotalCount 0 without querying.
        var filteredPages = filteredPageReferences?.ToList();
        if (filteredPages is { Count: 0 })
        {
            return (
                [],
                new PaginationData
                {
                    Page = page,
                    ItemsPerPage = itemsPerPage,
                    TotalCount = 0
                });
        }

        var parameters = new Dictionary<string, object>
        {
            ["siteDefinitionId"] = siteDefinitionId,
            ["language"] = language,
            ["Assessment"] = (int)SiteCategory.Assessment,
            ["Pass"] = (int)AssessmentSeverity.Pass,
            ["issueCheckerId"] = issueCheckerId
        };
        var whereClauses = new List<string>
        {
            "sp.SiteDefinitionId = @siteDefinitionId",
            "sp.Language = @language",
            "sp.Category = @Assessment"
        };
        // Severity is checked on the aggregated row, i.e. the highest severity this checker
        // produced on the page.
        var severityWhere = string.Empty;
        if (severity.HasValue)
        {
            severityWhere = "AND affectedPages.Severity = @severity";
            parameters["severity"] = (int)severity.Value;
        }

        // Filtered content references are sent as a table-valued parameter; the provider test
        // treats two NULL providers as equal, because NULL = NULL is not true in SQL and pages of
        // the default provider would otherwise never match.
        if (filteredPages is not null)
        {
            var contentReferenceTable = ContentReferenceTable.CreateTvpDataTable(filteredPages);
            whereClauses.Add(
                """
                EXISTS (
                SELECT 1 FROM @contentReferenceTable filter
                WHERE filter.ID = ap.ContentReferenceId
                AND (filter.Provider = ap.ProviderName
                OR (filter.Provider IS NULL AND ap.ProviderName IS NULL))
                )
                """);
            parameters["contentReferenceTable"] = contentReferenceTable;
        }

        // The inner query groups per page, language, type and checker, and the windowed
        // SUM(SUM(...)) totals those groups over all checkers of the same page and type; the
        // checker filter sits in the outer WHERE so those totals are computed before it. For
        // example SEO checkers A with 2 of 4 and B with 4 of 6 on a page give TotalScore 6 and
        // TotalMaxScore 10, so the row for A shows PageScore 60, and IssueCount likewise counts
        // non-passing results of every checker on that page and type. LastCheck is the scan time
        // of the row's type; @issueCheckerId comes from nameof on the method parameter and must
        // match the dictionary key.
        var selectColumns = $"""

                             SELECT
                                 affectedPages.{nameof(IssueCheckerAffectedAssessmentPageProjected.IssuePageId)},
                                 affectedPages.{nameof(IssueCheckerAffectedAssessmentPageProjected.ContentId)},
                                 affectedPages.{nameof(IssueCheckerAffectedAssessmentPageProjected.ProviderName)},
                                 affectedPages.{nameof(IssueCheckerAffectedAssessmentPageProjected.Language)},
                                 affectedPages.{nameof(IssueCheckerAffectedAssessmentPageProjected.Severity)},
                                 CASE
                                     WHEN affectedPages.TotalMaxScore = 0 THEN 0
                                     ELSE CAST(ROUND(affectedPages.TotalScore / affectedPages.TotalMaxScore * 100, 0) AS int)
                                 END AS {nameof(IssueCheckerAffectedAssessmentPageProjected.PageScore)},
                                 affectedPages.{nameof(IssueCheckerAffectedAssessmentPageProjected.IssueCount)},
                                 affectedPages.{nameof(IssueCheckerAffectedAssessmentPageProjected.LastCheck)}
                             FROM (
                                 SELECT
                                     ap.{nameof(AssessmentPageEntity.Id)} AS {nameof(IssueCheckerAffectedAssessmentPageProjected.IssuePageId)},
                                     ap.{nameof(AssessmentPageEntity.ContentReferenceId)} AS {nameof(IssueCheckerAffectedAssessmentPageProjected.ContentId)},
                                     ap.{nameof(AssessmentPageEntity.ProviderName)} AS {nameof(IssueCheckerAffectedAssessmentPageProjected.ProviderName)},
                                     sp.{nameof(SiteProfile.Language)} AS {nameof(IssueCheckerAffectedAssessmentPageProjected.Language)},
                                     cr.{nameof(AssessmentCheckResult.AssessmentType)},
                                     cr.{nameof(AssessmentCheckResult.IssueCheckerId)},
                                     MAX(cr.{nameof(AssessmentCheckResult.Severity)}) AS {nameof(IssueCheckerAffectedAssessmentPageProjected.Severity)},
                                     SUM(SUM(CAST(cr.{nameof(AssessmentCheckResult.Score)} AS float))) OVER (
                                         PARTITION BY ap.{nameof(AssessmentPageEntity.Id)}, cr.{nameof(AssessmentCheckResult.AssessmentType)}
                                     ) AS TotalScore,
                                     SUM(SUM(CAST(cr.{nameof(AssessmentCheckResult.MaxScore)} AS float))) OVER (
                                         PARTITION BY ap.{nameof(AssessmentPageEntity.Id)}, cr.{nameof(AssessmentCheckResult.AssessmentType)}
                                     ) AS TotalMaxScore,
                                     SUM(SUM(CASE
                                         WHEN cr.{nameof(AssessmentCheckResult.Severity)} <> @{nameof(AssessmentSeverity.Pass)} THEN 1
                                         ELSE 0
                                     END)) OVER (
                                         PARTITION BY ap.{nameof(AssessmentPageEntity.Id)}, cr.{nameof(AssessmentCheckResult.AssessmentType)}
                                     ) AS {nameof(IssueCheckerAffectedAssessmentPageProjected.IssueCount)},
                                     MAX(CASE cr.{nameof(AssessmentCheckResult.AssessmentType)}
                                         WHEN {(int)AssessmentType.Seo} THEN assessment.{nameof(AssessmentPageAssessment.SeoScanned)}
                                         WHEN {(int)AssessmentType.Performance} THEN assessment.{nameof(AssessmentPageAssessment.PerformanceScanned)}
                                         WHEN {(int)AssessmentType.Accessibility} THEN assessment.{nameof(AssessmentPageAssessment.AccessibilityScanned)}
                                         WHEN {(int)AssessmentType.Security} THEN assessment.{nameof(AssessmentPageAssessment.SecurityScanned)}
                                         WHEN {(int)AssessmentType.Search} THEN assessment.{nameof(AssessmentPageAssessment.SearchScanned)}
                                     END) AS {nameof(IssueCheckerAffectedAssessmentPageProjected.LastCheck)}
                                 FROM {TableName} cr
                                 INNER JOIN {AssessmentPageEntity.TableName} ap
                                 ON ap.{nameof(AssessmentPageEntity.Id)} = cr.{nameof(AssessmentCheckResult.IssuePageId)}
                                 LEFT JOIN {AssessmentPageAssessment.TableName} assessment
                                 ON assessment.{nameof(AssessmentPageAssessment.IssuePageId)} = ap.{nameof(AssessmentPageEntity.Id)}
                                 INNER JOIN {SiteProfile.TableName} sp
                                 ON sp.{nameof(SiteProfile.Id)} = cr.{nameof(AssessmentCheckResult.SiteProfileId)}
                                 WHERE {string.Join(" AND ", whereClauses)}
                                 GROUP BY
                                     ap.{nameof(AssessmentPageEntity.Id)},
                                     ap.{nameof(AssessmentPageEntity.ContentReferenceId)},
                                     ap.{nameof(AssessmentPageEntity.ProviderName)},
                                     sp.{nameof(SiteProfile.Language)},
                                     cr.{nameof(AssessmentCheckResult.AssessmentType)},
                                     cr.{nameof(AssessmentCheckResult.IssueCheckerId)}
                             ) affectedPages
                             WHERE affectedPages.{nameof(IssueCheckerAffectedAssessmentPageProjected.IssueCheckerId)} = @{nameof(issueCheckerId)}
                             {severityWhere}
                             """;

        // The sort column goes into the SQL as text, so only the names returned by
        // ResolveAffectedPageSortColumn can reach the ORDER BY; those names are resolved from
        // AffectedAssessmentPageProjected but equal the column aliases used in this projection.
        var sortColumn = ResolveAffectedPageSortColumn(sortBy);
        var sortDirection = sortDesc ? "DESC" : "ASC";
        var orderParts = new List<string> { $"{sortColumn} {sortDirection}" };
        // IssuePageId ASC is added as a tie-breaker when sorting by another column, so rows with
        // equal scores or counts keep one order from page to page; it is skipped when IssuePageId
        // already is the sort column.
        if (!string.Equals(sortColumn, nameof(IssueCheckerAffectedAssessmentPageProjected.IssuePageId),
                StringComparison.OrdinalIgnoreCase))
            orderParts.Add($"{nameof(IssueCheckerAffectedAssessmentPageProjected.IssuePageId)} ASC");

        var orderBy = "ORDER BY " + string.Join(", ", orderParts);

        return await ProjectedPaginateAsync<IssueCheckerAffectedAssessmentPageProjected>(
            sqlQuery: selectColumns,
            sqlOrderBy: orderBy,
            sqlCount: null,
            pageIndex: page,
            pageSize: itemsPerPage,
            parameters: parameters,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Summarises one assessment type for one site definition and language: how many pages were
    /// scanned, their average score, and how many have issues, critical issues or none.
    /// </summary>
    public async Task<AssessmentPageSummaryProjected> GetPageSummaryAsync(
        Guid siteDefinitionId,
        string language,
        AssessmentType assessmentType,
        IEnumerable<Guid> criticalIssueCheckerIds,
        CancellationToken cancellationToken = default)
    {
        // Maps the type to its scanned-time column; an unmapped value throws before any SQL is
        // built, since the column name is inserted into the query text.
        var lastCheckedColumn = assessmentType switch
        {
            AssessmentType.Seo => nameof(AssessmentPageAssessment.SeoScanned),
            AssessmentType.Performance => nameof(AssessmentPageAssessment.PerformanceScanned),
            AssessmentType.Accessibility => nameof(AssessmentPageAssessment.AccessibilityScanned),
            AssessmentType.Security => nameof(AssessmentPageAssessment.SecurityScanned),
            AssessmentType.Search => nameof(AssessmentPageAssessment.SearchScanned),
            _ => throw new ArgumentOutOfRangeException(nameof(assessmentType), assessmentType, null)
        };

        var parameters = new Dictionary<string, object>
        {
            ["siteDefinitionId"] = siteDefinitionId,
            ["language"] = language,
            ["assessmentType"] = (int)assessmentType,
            ["Pass"] = (int)AssessmentSeverity.Pass,
            ["Assessment"] = (int)SiteCategory.Assessment
        };
        // Critical checker ids decide which non-passing results make a page critical.
        var criticalCheckerIds = criticalIssueCheckerIds.Distinct().ToArray();
        // With no critical checkers the expression stays "1 = 0", which is never true, so
        // IsCritical is 0 for every page and CriticalPages comes out 0.
        var isCriticalExpression = "1 = 0";
        if (criticalCheckerIds.Length > 0)
        {
            // The distinct prefix keeps these parameter names apart from the fixed keys above,
            // which matters because Dictionary.Add throws on a duplicate key.
            var criticalSqlWhere =
                BuildSqlWhereIn("cr.IssueCheckerId", criticalCheckerIds, out var criticalParameters, "criticalIssueCheckerIds");
            isCriticalExpression = criticalSqlWhere.ToString();
            foreach (var criticalParameter in criticalParameters)
            {
                parameters.Add(criticalParameter.Key, criticalParameter.Value);
            }
        }

        // Only pages with a scan time for this type are counted, which also makes the LEFT JOIN to
        // the assessment table act as an inner join; results are still left-joined, so a scanned
        // page without results gets SiteScoreConstants.MaxScore. Page scores are not rounded until
        // after averaging, e.g. 80.4 and 90.0 average to 85.2 and round to 85. With no scanned
        // pages TotalPages is 0, the COALESCE calls turn the sums into 0, and AverageScore and
        // LastChecked are NULL.
        var sql = $"""

                   WITH pageSummaries AS (
                       SELECT
                           ap.{nameof(AssessmentPageEntity.Id)},
                           assessment.{lastCheckedColumn} AS {nameof(AssessmentPageSummaryProjected.LastChecked)},
                           CASE
                               WHEN COUNT(cr.{nameof(AssessmentCheckResult.Id)}) = 0 THEN {(int)SiteScoreConstants.MaxScore}
                               WHEN COALESCE(SUM(CAST(cr.{nameof(AssessmentCheckResult.MaxScore)} AS float)), 0) = 0 THEN 0
                               ELSE SUM(CAST(cr.{nameof(AssessmentCheckResult.Score)} AS float)) /
                                   SUM(CAST(cr.{nameof(AssessmentCheckResult.MaxScore)} AS float)) * 100
                           END AS PageScore,
                           MAX(CASE
                               WHEN cr.{nameof(AssessmentCheckResult.Severity)} <> @{nameof(AssessmentSeverity.Pass)} THEN 1
                               ELSE 0
                           END) AS HasIssues,
                           MAX(CASE
                               WHEN cr.{nameof(AssessmentCheckResult.Severity)} <> @{nameof(AssessmentSeverity.Pass)}
                               AND {isCriticalExpression} THEN 1
                               ELSE 0
                           END) AS IsCritical
                       FROM {AssessmentPageEntity.TableName} ap
                       INNER JOIN {SiteProfile.TableName} sp
                       ON sp.{nameof(SiteProfile.Id)} = ap.{nameof(AssessmentPageEntity.SiteProfileId)}
                       LEFT JOIN {AssessmentPageAssessment.TableName} assessment
                       ON assessment.{nameof(AssessmentPageAssessment.IssuePageId)} = ap.{nameof(AssessmentPageEntity.Id)}
                       LEFT JOIN {TableName} cr
                       ON cr.{nameof(AssessmentCheckResult.IssuePageId)} = ap.{nameof(AssessmentPageEntity.Id)}
                       AND cr.{nameof(AssessmentCheckResult.AssessmentType)} = @{nameof(assessmentType)}
                       WHERE sp.{nameof(SiteProfile.SiteDefinitionId)} = @{nameof(siteDefinitionId)}
                       AND sp.{nameof(SiteProfile.Language)} = @{nameof(language)}
                       AND sp.Category = @Assessment
                       AND assessment.{lastCheckedColumn} IS NOT NULL
                       GROUP BY
                           ap.{nameof(AssessmentPageEntity.Id)},
                           assessment.{lastCheckedColumn}
                   )
                   SELECT
                       COUNT(*) AS {nameof(AssessmentPageSummaryProjected.TotalPages)},
                       CAST(ROUND(AVG(PageScore), 0) AS int) AS {nameof(AssessmentPageSummaryProjected.AverageScore)},
                       COALESCE(SUM(HasIssues), 0) AS {nameof(AssessmentPageSummaryProjected.PagesWithIssues)},
                       COALESCE(SUM(IsCritical), 0) AS {nameof(AssessmentPageSummaryProjected.CriticalPages)},
                       COALESCE(SUM(CASE WHEN HasIssues = 0 THEN 1 ELSE 0 END), 0) AS {nameof(AssessmentPageSummaryProjected.HealthyPages)},
                       MAX({nameof(AssessmentPageSummaryProjected.LastChecked)}) AS {nameof(AssessmentPageSummaryProjected.LastChecked)}
                   FROM pageSummaries
                   """;

        // The aggregate query returns one row even when nothing matches, and a null result from
        // the helper still yields a default summary rather than null.
        var summary = await ProjectOneAsync<AssessmentPageSummaryProjected>(sql, parameters, cancellationToken);
        return summary ?? new AssessmentPageSummaryProjected();
    }

    /// <summary>
    /// Pages with at least one result for the site definition and language, optionally for one
    /// assessment type, with score, issue count and last check, sorted and paged.
    /// </summary>
    public async
        Task<(List<AffectedAssessmentPageProjected> Items, PaginationData Pagination)>
        PaginateAffectedPagesAsync(
            Guid siteDefinitionId,
            string language,
            AssessmentType? assessmentType,
            IEnumerable<EPiServer.Core.ContentReference>? filteredPageReferences,
            string sortBy,
            bool sortDesc,
            int page,
            int itemsPerPage,
            CancellationToken cancellationToken = default)
    {
        // As above, a null filter means all pages, and an empty filter returns an empty page with
        // TotalCount 0 without querying.
        var filteredPages = filteredPageReferences?.ToList();
        if (filteredPages is { Count: 0 })
        {
            return (
                [],
                new PaginationData
                {
                    Page = page,
                    ItemsPerPage = itemsPerPage,
                    TotalCount = 0
                });
        }

        var parameters = new Dictionary<string, object>
        {
            ["siteDefinitionId"] = siteDefinitionId,
            ["language"] = language,
            ["Assessment"] = (int)SiteCategory.Assessment,
            ["Pass"] = (int)AssessmentSeverity.Pass
        };

        var whereClauses = new List<string>
        {
            "sp.SiteDefinitionId = @siteDefinitionId",
            "sp.Language = @language",
            "sp.Category = @Assessment"
        };

        // Without a type every result of the page is aggregated together, so PageScore and
        // IssueCount span all assessment types and LastCheck is the latest scan time among the
        // types that have results.
        if (assessmentType.HasValue)
        {
            whereClauses.Add("cr.AssessmentType = @assessmentType");
            parameters["assessmentType"] = (int)assessmentType.Value;
        }

        // Same content-reference filter as in PaginateIssueCheckerAffectedPagesAsync, with NULL
        // providers matched to each other.
        if (filteredPages is not null)
        {
            var contentReferenceTable = ContentReferenceTable.CreateTvpDataTable(filteredPages);
            whereClauses.Add(
                """
                EXISTS (
                SELECT 1 FROM @contentReferenceTable filter
                WHERE filter.ID = ap.ContentReferenceId
                AND (filter.Provider = ap.ProviderName
                OR (filter.Provider IS NULL AND ap.ProviderName IS NULL))
                )
                """);
            parameters["contentReferenceTable"] = contentReferenceTable;
        }

        // Results drive the query through INNER JOINs, so a page appears only when it has at least
        // one matching result row. PageScore is the sum of scores over the sum of max scores, e.g.
        // rows of 3 of 5 and 2 of 5 give 5 of 10 and a score of 50; IssueCount counts the
        // non-passing rows; LastCheck is the latest scan time among the types present.
        var selectColumns = $"""

                             SELECT
                                 ap.{nameof(AssessmentPageEntity.Id)} AS {nameof(AffectedAssessmentPageProjected.IssuePageId)},
                                 ap.{nameof(AssessmentPageEntity.ContentReferenceId)} AS {nameof(AffectedAssessmentPageProjected.ContentId)},
                                 ap.{nameof(AssessmentPageEntity.ProviderName)} AS {nameof(AffectedAssessmentPageProjected.ProviderName)},
                                 sp.{nameof(SiteProfile.Language)} AS {nameof(AffectedAssessmentPageProjected.Language)},
                                 CASE
                                     WHEN SUM(CAST(cr.{nameof(AssessmentCheckResult.MaxScore)} AS float)) = 0 THEN 0
                                     ELSE CAST(ROUND(
                                         SUM(CAST(cr.{nameof(AssessmentCheckResult.Score)} AS float)) /
                                         SUM(CAST(cr.{nameof(AssessmentCheckResult.MaxScore)} AS float)) * 100,
                                         0) AS int)
                                 END AS {nameof(AffectedAssessmentPageProjected.PageScore)},
                                 SUM(CASE
                                     WHEN cr.{nameof(AssessmentCheckResult.Severity)} <> @{nameof(AssessmentSeverity.Pass)} THEN 1
                                     ELSE 0
                                 END) AS {nameof(AffectedAssessmentPageProjected.IssueCount)},
                                 MAX(CASE cr.{nameof(AssessmentCheckResult.AssessmentType)}
                                     WHEN {(int)AssessmentType.Seo} THEN assessment.{nameof(AssessmentPageAssessment.SeoScanned)}
                                     WHEN {(int)AssessmentType.Performance} THEN assessment.{nameof(AssessmentPageAssessment.PerformanceScanned)}
                                     WHEN {(int)AssessmentType.Accessibility} THEN assessment.{nameof(AssessmentPageAssessment.AccessibilityScanned)}
                                     WHEN {(int)AssessmentType.Security} THEN assessment.{nameof(AssessmentPageAssessment.SecurityScanned)}
                                     WHEN {(int)AssessmentType.Search} THEN assessment.{nameof(AssessmentPageAssessment.SearchScanned)}
                                 END) AS {nameof(AffectedAssessmentPageProjected.LastCheck)}
                             FROM {TableName} cr
                             INNER JOIN {AssessmentPageEntity.TableName} ap
                             ON ap.{nameof(AssessmentPageEntity.Id)} = cr.{nameof(AssessmentCheckResult.IssuePageId)}
                             LEFT JOIN {AssessmentPageAssessment.TableName} assessment
                             ON assessment.{nameof(AssessmentPageAssessment.IssuePageId)} = ap.{nameof(AssessmentPageEntity.Id)}
                             INNER JOIN {SiteProfile.TableName} sp
                             ON sp.{nameof(SiteProfile.Id)} = cr.{nameof(AssessmentCheckResult.SiteProfileId)}
                             WHERE {string.Join(" AND ", whereClauses)}
                             GROUP BY
                                 ap.{nameof(AssessmentPageEntity.Id)},
                                 ap.{nameof(AssessmentPageEntity.ContentReferenceId)},
                                 ap.{nameof(AssessmentPageEntity.ProviderName)},
                                 sp.{nameof(SiteProfile.Language)}
                             """;

        // Sort columns are limited to the known aliases, and IssuePageId breaks ties so equal
        // values keep a fixed order across pages.
        var sortColumn = ResolveAffectedPageSortColumn(sortBy);
        var sortDirection = sortDesc ? "DESC" : "ASC";
        var orderParts = new List<string> { $"{sortColumn} {sortDirection}" };
        if (!string.Equals(sortColumn, nameof(AffectedAssessmentPageProjected.IssuePageId),
                StringComparison.OrdinalIgnoreCase))
            orderParts.Add($"{nameof(AffectedAssessmentPageProjected.IssuePageId)} ASC");

        var orderBy = "ORDER BY " + string.Join(", ", orderParts);

        return await ProjectedPaginateAsync<AffectedAssessmentPageProjected>(
            sqlQuery: selectColumns,
            sqlOrderBy: orderBy,
            sqlCount: null,
            pageIndex: page,
            pageSize: itemsPerPage,
            parameters: parameters,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Maps a requested sort name, ignoring case, to one of the result column aliases; unknown or
    /// empty names fall back to IssuePageId, so arbitrary text from a caller never becomes part of
    /// the ORDER BY.
    /// </summary>
    private static string ResolveAffectedPageSortColumn(string sortBy)
    {
        if (string.Equals(sortBy, nameof(AffectedAssessmentPageProjected.PageScore), StringComparison.OrdinalIgnoreCase))
            return nameof(AffectedAssessmentPageProjected.PageScore);
        if (string.Equals(sortBy, nameof(AffectedAssessmentPageProjected.IssueCount), StringComparison.OrdinalIgnoreCase))
            return nameof(AffectedAssessmentPageProjected.IssueCount);
        if (string.Equals(sortBy, nameof(AffectedAssessmentPageProjected.LastCheck), StringComparison.OrdinalIgnoreCase))
            return nameof(AffectedAssessmentPageProjected.LastCheck);

        return nameof(AffectedAssessmentPageProjected.IssuePageId);
    }

    /// <summary>
    /// Deletes every result row, of every type and both site and page level, belonging to the given
    /// site profiles.
    /// </summary>
    public async Task DeleteManyBySiteProfileIdsAsync(IEnumerable<Guid> siteProfileIds, CancellationToken cancellationToken = default)
    {
        // Duplicates are removed and an empty list returns at once, so no delete without an IN
        // clause is issued.
        var ids = siteProfileIds.Distinct().ToArray();
        if (ids.Length == 0)
            return;

        // The fragment already carries its own WHERE keyword, and the column name is left
        // unqualified because no table alias is used in this delete.
        var sqlWhere = "WHERE " + BuildSqlWhereIn(nameof(AssessmentCheckResult.SiteProfileId), ids, out var parameters);

        await DeleteAsync(sqlWhere, parameters, cancellationToken);
    }
}
