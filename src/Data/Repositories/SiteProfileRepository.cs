/*
 * Stores site profiles (one site, language and category each) and projects them with the issue
 * totals the site profile views show. The totals come from the profile's content issues (all
 * issues; open ones, i.e. neither resolved nor ignored and not already existing text; open ones
 * with a suggestion to review; open ones still to generate) and from its issue pages that keep an
 * unresolved issue. Assessment sites add one score per assessment type, the profile's check
 * results summed over their maximum and scaled to SiteScoreConstants.MaxScore. Every value goes in
 * as a parameter; an empty id or language list gives an empty result without a query.
 */
using System.Text;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Features.Assessments;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

/// <summary>
/// Builds on the generic Repository&lt;SiteProfile&gt;, whose helpers (GetManyAsync, GetAsync,
/// ProjectManyAsync&lt;T&gt;, BuildSqlWhereIn, BuildDbParameters, ExecuteNonQueryAsync) run the SQL
/// written here. The Project methods return read models with totals, and the Get methods return
/// plain rows.
/// </summary>
internal class SiteProfileRepository(IDbExecutor dbExecutor)
    : Repository<SiteProfile>(dbExecutor), ISiteProfileRepository
{
    /// <summary>
    /// Used both by the base class and by the raw SQL in this class.
    /// </summary>
    public override string TableName => SiteProfile.TableName;

    private static string ProjectionSql => $"""
        SELECT sp.{nameof(SiteProfile.Id)}, sp.{nameof(SiteProfile.IsMainLanguage)}, sp.{nameof(SiteProfile.SiteDefinitionId)},
            sp.{nameof(SiteProfile.Language)}, sp.{nameof(SiteProfile.LastScanned)}, sp.{nameof(SiteProfile.Category)},
            sp.{nameof(SiteProfile.TotalItems)}, sp.{nameof(SiteProfile.TotalIssuePages)},
            issues.{nameof(SiteProfileProjected.TotalIssues)},
            ISNULL(issues.{nameof(SiteProfileProjected.TotalMissing)}, 0) AS {nameof(SiteProfileProjected.TotalMissing)},
            ISNULL(issues.{nameof(SiteProfileProjected.TotalReview)}, 0) AS {nameof(SiteProfileProjected.TotalReview)},
            ISNULL(issues.{nameof(SiteProfileProjected.TotalGenerate)}, 0) AS {nameof(SiteProfileProjected.TotalGenerate)},
            pages.{nameof(SiteProfileProjected.TotalUnresolvedIssuePages)}
        FROM {SiteProfile.TableName} sp
        OUTER APPLY (
            SELECT COUNT(*) AS {nameof(SiteProfileProjected.TotalIssues)},
                SUM(CASE WHEN open_issue.IsOpen = 1 THEN 1 ELSE 0 END) AS {nameof(SiteProfileProjected.TotalMissing)},
                SUM(CASE WHEN open_issue.IsOpen = 1 AND ci.{nameof(ContentIssue.SuggestedText)} IS NOT NULL THEN 1 ELSE 0 END) AS {nameof(SiteProfileProjected.TotalReview)},
                SUM(CASE WHEN open_issue.IsOpen = 1 AND ci.{nameof(ContentIssue.SuggestedText)} IS NULL THEN 1 ELSE 0 END) AS {nameof(SiteProfileProjected.TotalGenerate)}
            FROM {ContentIssue.TableName} ci
            CROSS APPLY (SELECT CASE WHEN ci.{nameof(ContentIssue.Status)} NOT IN (@Resolved, @Ignored)
                AND (ci.{nameof(ContentIssue.GenerationType)} IS NULL OR ci.{nameof(ContentIssue.GenerationType)} <> @Existing) THEN 1 ELSE 0 END AS IsOpen) open_issue
            WHERE ci.{nameof(ContentIssue.SiteProfileId)} = sp.{nameof(SiteProfile.Id)}
        ) issues
        OUTER APPLY (
            SELECT COUNT(*) AS {nameof(SiteProfileProjected.TotalUnresolvedIssuePages)}
            FROM {IssuePage.TableName} ip
            WHERE ip.{nameof(IssuePage.SiteProfileId)} = sp.{nameof(SiteProfile.Id)}
            AND EXISTS (
                SELECT 1 FROM {IssuePageContentIssue.TableName} m
                WHERE m.{nameof(IssuePageContentIssue.IssuePageId)} = ip.{nameof(IssuePage.Id)}
                AND m.{nameof(IssuePageContentIssue.IsResolved)} = 0)
        ) pages
        """;

    /// <summary>
    /// Enum values are bound as their int values, and every projection query binds all three.
    /// </summary>
    private static Dictionary<string, object> ProjectionParameters() => new()
    {
        ["Resolved"] = (int)ContentIssueStatus.Resolved,
        ["Ignored"] = (int)ContentIssueStatus.Ignored,
        ["Existing"] = (int)ContentIssueGenerationType.Existing
    };

    /// <summary>
    /// Runs the projection with the given AND-ed conditions; an empty profile is one without items.
    /// </summary>
    private Task<List<SiteProfileProjected>> ProjectWhereAsync(List<string> conditions, Dictionary<string, object> parameters, bool excludeEmptySiteProfiles, CancellationToken cancellationToken = default)
    {
        // This appends to the caller's list, so the list passed in is changed.
        if (excludeEmptySiteProfiles)
        {
            conditions.Add($"sp.{nameof(SiteProfile.TotalItems)} > 0");
        }

        var sql = new StringBuilder(ProjectionSql);

        // With no conditions there is no WHERE clause, and every profile of every category is
        // returned.
        if (conditions.Count > 0)
        {
            sql.AppendLine().Append("WHERE ").AppendJoin(" AND ", conditions);
        }

        // The fixed order gives callers a stable listing by site and then by language.
        sql.AppendLine().Append($"ORDER BY sp.{nameof(SiteProfile.SiteDefinitionId)}, sp.{nameof(SiteProfile.Language)}");
        // The projection's own parameters are merged in last, so every call binds @Resolved,
        // @Ignored and @Existing.
        parameters.Merge(ProjectionParameters());
        return ProjectManyAsync<SiteProfileProjected>(sql.ToString(), parameters, cancellationToken);
    }

    /// <summary>
    /// Adds "column IN (...)" for the values to the conditions; false when there are no values.
    /// </summary>
    private static bool AddIn<T>(List<string> conditions, Dictionary<string, object> parameters, string column, IEnumerable<T> values, string prefix)
    {
        // Distinct gives each repeated value only one parameter, and the prefix is handed on for
        // naming the parameters.
        var sqlWhereIn = BuildSqlWhereIn(column, values.Distinct().ToList(), out var inParameters, prefix);
        // An empty clause means no values were given. Callers treat that as matching nothing and
        // return an empty list without running a query.
        if (sqlWhereIn.Length == 0)
        {
            return false;
        }

        // The condition and its parameters are added only when there are values.
        conditions.Add(sqlWhereIn.ToString());
        parameters.Merge(inParameters);
        return true;
    }

    /// <summary>
    /// Applies no filters, and empty profiles are kept unless asked otherwise.
    /// </summary>
    public Task<List<SiteProfileProjected>> ProjectAllAsync(bool excludeEmptySiteProfiles = false)
        => ProjectWhereAsync([], new(), excludeEmptySiteProfiles);

    /// <summary>
    /// Empty profiles are excluded by default here, unlike the single-site overload. Because of the
    /// ||, an empty site list returns before the languages are looked at.
    /// </summary>
    public async Task<List<SiteProfileProjected>> ProjectManyAsync(IEnumerable<Guid> siteDefinitionIds, SiteProfileCategory category, IEnumerable<string> languages, bool excludeEmptySiteProfiles = true)
    {
        var conditions = new List<string> { $"sp.{nameof(SiteProfile.Category)} = @Category" };
        var parameters = new Dictionary<string, object> { ["Category"] = (int)category };
        if (!AddIn(conditions, parameters, $"sp.{nameof(SiteProfile.SiteDefinitionId)}", siteDefinitionIds, "siteDefinitionId")
            || !AddIn(conditions, parameters, $"sp.{nameof(SiteProfile.Language)}", languages, "language"))
        {
            return [];
        }

        return await ProjectWhereAsync(conditions, parameters, excludeEmptySiteProfiles);
    }

    /// <summary>
    /// Wraps the single site in a list and includes empty profiles by default.
    /// </summary>
    public Task<List<SiteProfileProjected>> ProjectManyAsync(Guid siteDefinitionId, SiteProfileCategory category, IEnumerable<string> languages, bool excludeEmptySiteProfiles = false)
        => ProjectManyAsync([siteDefinitionId], category, languages, excludeEmptySiteProfiles);

    /// <summary>
    /// Always includes empty profiles.
    /// </summary>
    public async Task<List<SiteProfileProjected>> ProjectAssessmentProfilesAsync(IEnumerable<Guid> siteDefinitionIds, IEnumerable<string> languages, CancellationToken cancellationToken = default)
        => await ProjectManyAsync(siteDefinitionIds, SiteProfileCategory.Assessment, languages, false);

    /// <summary>
    /// Returns one row per assessment profile with five scores, without the issue totals.
    /// </summary>
    public async Task<List<AssessmentSiteProjected>> ProjectAssessmentSitesAsync(IEnumerable<Guid> siteDefinitionIds, IEnumerable<string> languages, CancellationToken cancellationToken = default)
    {
        var conditions = new List<string> { $"sp.{nameof(SiteProfile.Category)} = @Category" };
        // MaxScore is bound as a decimal for the scaling inside each score subquery.
        var parameters = new Dictionary<string, object>
        {
            ["Category"] = (int)SiteProfileCategory.Assessment,
            ["MaxScore"] = (decimal)SiteScoreConstants.MaxScore
        };
        // An empty site list or an empty language list returns an empty result without a query.
        if (!AddIn(conditions, parameters, $"sp.{nameof(SiteProfile.SiteDefinitionId)}", siteDefinitionIds, "siteDefinitionId")
            || !AddIn(conditions, parameters, $"sp.{nameof(SiteProfile.Language)}", languages, "language"))
        {
            return [];
        }

        // Adds its own @type parameter to the shared dictionary as a side effect. It runs while
        // the sql string below is interpolated, which is before the query executes.
        string Score(AssessmentType type, string alias)
        {
            parameters[$"type{alias}"] = (int)type;
            // NULLIF turns a zero maximum into NULL, so a profile with no results of that type, or
            // with only zero maxima, gets a null score rather than a division error.
            return $"""
                (SELECT CAST(SUM(cr.{nameof(AssessmentCheckResult.Score)}) / NULLIF(SUM(cr.{nameof(AssessmentCheckResult.MaxScore)}), 0) * @MaxScore AS float)
                 FROM {AssessmentCheckResult.TableName} cr
                 WHERE cr.{nameof(AssessmentCheckResult.SiteProfileId)} = sp.{nameof(SiteProfile.Id)}
                 AND cr.{nameof(AssessmentCheckResult.AssessmentType)} = @type{alias}) AS {alias}
                """;
        }

        // The conditions always contain the category filter, so the WHERE clause is never empty.
        var sql = $"""
            SELECT sp.{nameof(SiteProfile.Id)} AS {nameof(AssessmentSiteProjected.SiteProfileId)},
                sp.{nameof(SiteProfile.SiteDefinitionId)}, sp.{nameof(SiteProfile.LastScanned)}, sp.{nameof(SiteProfile.Language)},
                {Score(AssessmentType.Seo, nameof(AssessmentSiteProjected.SeoScore))},
                {Score(AssessmentType.Performance, nameof(AssessmentSiteProjected.PerformanceScore))},
                {Score(AssessmentType.Accessibility, nameof(AssessmentSiteProjected.AccessibilityScore))},
                {Score(AssessmentType.Security, nameof(AssessmentSiteProjected.SecurityScore))},
                {Score(AssessmentType.Search, nameof(AssessmentSiteProjected.SearchScore))}
            FROM {SiteProfile.TableName} sp
            WHERE {string.Join(" AND ", conditions)}
            ORDER BY sp.{nameof(SiteProfile.SiteDefinitionId)}, sp.{nameof(SiteProfile.Language)}
            """;

        // Aliases match the AssessmentSiteProjected property names, and the rows map by those
        // names.
        return await ProjectManyAsync<AssessmentSiteProjected>(sql, parameters, cancellationToken);
    }

    /// <summary>
    /// Includes empty profiles and returns the first match, or null when there is none.
    /// </summary>
    public async Task<SiteProfileProjected?> ProjectOneAsync(Guid siteDefinitionId, string language, SiteProfileCategory category)
        => (await ProjectManyAsync([siteDefinitionId], category, [language], false)).FirstOrDefault();

    /// <summary>
    /// Looks up one profile by id, including an empty one.
    /// </summary>
    public async Task<SiteProfileProjected?> ProjectByIdAsync(Guid id)
        => (await ProjectWhereAsync([$"sp.{nameof(SiteProfile.Id)} = @Id"], new() { ["Id"] = id }, false)).FirstOrDefault();

    /// <summary>
    /// Returns the plain rows of every category for the site.
    /// </summary>
    public Task<List<SiteProfile>> GetManyBySiteDefinitionIdAsync(Guid siteDefinitionId)
        => GetManyAsync($"WHERE {nameof(SiteProfile.SiteDefinitionId)} = @SiteDefinitionId", new() { ["SiteDefinitionId"] = siteDefinitionId });

    /// <summary>
    /// Passes a null language list, so no language filter is applied.
    /// </summary>
    public Task<List<SiteProfile>> GetManyAsync(Guid siteDefinitionId, SiteProfileCategory[] category, CancellationToken cancellationToken = default)
        => GetManyAsync((Guid?)siteDefinitionId, null, category, cancellationToken);

    /// <summary>
    /// A null site or language list leaves that filter out; an empty category or language list
    /// matches nothing.
    /// </summary>
    public async Task<List<SiteProfile>> GetManyAsync(Guid? siteDefinitionId, IEnumerable<string> language, SiteProfileCategory[] categories, CancellationToken cancellationToken = default)
    {
        // Conditions are optional here, unlike in the projection queries.
        var conditions = new List<string>();
        var parameters = new Dictionary<string, object>();
        // A null site id leaves the site filter out.
        if (siteDefinitionId.HasValue)
        {
            conditions.Add($"{nameof(SiteProfile.SiteDefinitionId)} = @SiteDefinitionId");
            parameters["SiteDefinitionId"] = siteDefinitionId.Value;
        }

        // A null category array is treated as empty and returns nothing. A null language list
        // skips the filter, but an empty one returns nothing.
        if (!AddIn(conditions, parameters, nameof(SiteProfile.Category), (categories ?? []).Select(x => (int)x), "category")
            || (language is not null && !AddIn(conditions, parameters, nameof(SiteProfile.Language), language, "language")))
        {
            return [];
        }

        // Reaching this line means the category condition was added, so the WHERE clause is never
        // empty.
        return await GetManyAsync("WHERE " + string.Join(" AND ", conditions), parameters, cancellationToken);
    }

    /// <summary>
    /// Returns the most recently scanned profile of the category. A null site id searches every
    /// site.
    /// </summary>
    public async Task<SiteProfile?> GetLastScannedSiteProfile(Guid? siteDefinitionId, SiteProfileCategory category)
    {
        // Never-scanned profiles are excluded. The trailing space keeps the appended clauses
        // separate from one another.
        var sql = new StringBuilder($"SELECT TOP 1 * FROM {TableName} WHERE {nameof(SiteProfile.Category)} = @Category AND {nameof(SiteProfile.LastScanned)} IS NOT NULL ");
        var parameters = new Dictionary<string, object> { ["Category"] = (int)category };
        // A null site id leaves out the site clause, so the newest scan across all sites is
        // returned.
        if (siteDefinitionId.HasValue)
        {
            sql.Append($"AND {nameof(SiteProfile.SiteDefinitionId)} = @SiteDefinitionId ");
            parameters["SiteDefinitionId"] = siteDefinitionId.Value;
        }

        // DESC together with TOP 1 picks the newest scan.
        sql.Append($"ORDER BY {nameof(SiteProfile.LastScanned)} DESC");
        return await GetAsync(sql.ToString(), parameters);
    }

    /// <summary>
    /// Marks the profile of the language as main and every other profile of the site and category
    /// as not main.
    /// </summary>
    public Task UpdateMainLanguage(Guid siteDefinitionId, string language, SiteProfileCategory category, CancellationToken cancellationToken = default)
    {
        // One statement sets the flag for every profile of the site and category. If no profile
        // has the language, all of them become 0.
        var sql = $"""
            UPDATE {TableName}
            SET {nameof(SiteProfile.IsMainLanguage)} = CASE WHEN {nameof(SiteProfile.Language)} = @Language THEN 1 ELSE 0 END
            WHERE {nameof(SiteProfile.SiteDefinitionId)} = @SiteDefinitionId AND {nameof(SiteProfile.Category)} = @Category
            """;
        // Unlike the projection queries, this statement takes its parameters through
        // BuildDbParameters.
        return ExecuteNonQueryAsync(sql, BuildDbParameters(new()
        {
            ["Language"] = language,
            ["SiteDefinitionId"] = siteDefinitionId,
            ["Category"] = (int)category
        }), cancellationToken);
    }

    /// <summary>
    /// Stores the number of issue pages the profile has now.
    /// </summary>
    public Task UpdateTotalIssuePages(Guid siteProfileId)
    {
        // The count is taken at the moment of the update and becomes 0 when the profile has no
        // issue pages.
        var sql = $"""
            UPDATE {TableName}
            SET {nameof(SiteProfile.TotalIssuePages)} = (
                SELECT COUNT(*) FROM {IssuePage.TableName} ip WHERE ip.{nameof(IssuePage.SiteProfileId)} = @Id)
            WHERE {nameof(SiteProfile.Id)} = @Id
            """;
        // This call passes no cancellation token.
        return ExecuteNonQueryAsync(sql, BuildDbParameters(new() { ["Id"] = siteProfileId }));
    }
}
