/*
 * Reads content quality issues from SQL Server by building query text in StringBuilders and
 * running it through the inherited GetAsync, GetManyAsync, ProjectManyAsync and PaginateAsync
 * helpers. Filters on issue type, id or page id go through BuildSqlWhereIn, which returns an IN
 * clause and a parameter dictionary that later filters add to, so each dictionary must travel with
 * the text it was built for. Issues reach pages through a mapping table that carries a per-page
 * IsResolved flag, and several queries join through it to find issues per page, related issues, or
 * a resolution state. Enum values are inlined as integers, other values are bound as parameters,
 * and sort columns are checked against a fixed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories
{
    /// <summary>
    /// Every method shown here only reads, and each builds its own SQL and parameters, so calls
    /// share no state apart from the two static column lists and the executor passed to the base.
    /// </summary>
    internal class ContentIssueRepository : Repository<ContentIssue>, IContentIssueRepository
    {
        /// <summary>
        /// Whitelist handed to SqlSortColumn.Resolve in BuildOrderBy; the resolved name is
        /// interpolated straight into ORDER BY, so a caller's sort value can only pick one of these
        /// names. Adding a column here makes it sortable in both paging methods.
        /// </summary>
        private static readonly string[] SortableColumns =
        [
            nameof(ContentIssue.Id),
            nameof(ContentIssue.OwnerContentId),
            nameof(ContentIssue.SourcePropertyName),
            nameof(ContentIssue.TargetPropertyName),
            nameof(ContentIssue.Status),
            nameof(ContentIssue.ContentIssueType),
        ];

        /// <summary>
        /// Select list for GetManyForScanAsync, each entry prefixed with the alias i. Properties
        /// not listed, such as SuggestedText, are not read from the database, so scan results must
        /// not be relied on for them.
        /// </summary>
        private static readonly string[] _scanColumns =
        [
            nameof(ContentIssue.Id),
            nameof(ContentIssue.SourceContent),
            nameof(ContentIssue.OwnerContentId),
            nameof(ContentIssue.TargetContentId),
            nameof(ContentIssue.OwnerContentLanguage),
            nameof(ContentIssue.MainLanguage),
            nameof(ContentIssue.ContentTypeGuid),
            nameof(ContentIssue.SourcePropertyName),
            nameof(ContentIssue.TargetPropertyName),
            nameof(ContentIssue.GenerationType),
            nameof(ContentIssue.TranslatedFromLanguage),
            nameof(ContentIssue.Status),
            nameof(ContentIssue.MessageSeverity),
            nameof(ContentIssue.SiteProfileId),
            nameof(ContentIssue.ContentIssueType),
            nameof(ContentIssue.SourcePropertyCombinationType),
            nameof(ContentIssue.ProviderName),
        ];

        public ContentIssueRepository(IDbExecutor dbExecutor) : base(dbExecutor) { }

        /// <summary>
        /// Some queries interpolate this name while others spell the same table name out literally,
        /// so a rename has to touch both.
        /// </summary>
        public override string TableName => "tblDorvatixAiToolsContentIssue";

        /// <summary>
        /// Finds the counterpart of one issue in another language: the issue with the same source
        /// content, owner, source and target property, target content and issue type whose
        /// OwnerContentLanguage equals targetLanguage. Yields at most one row.
        /// </summary>
        public Task<ContentIssue> GetRelatedLanguageContentIssueAsync(Guid contentIssueId, string targetLanguage)
        {
            var builder = new StringBuilder();

            // The CTE reads the anchor's key columns once by id; if no issue has that id the join
            // below matches nothing and the result is empty.
            builder.AppendLine("WITH AnchorIssue AS (");
            builder.AppendLine("SELECT");
            builder.AppendLine("SourceContent,");
            builder.AppendLine("OwnerContentId,");
            builder.AppendLine("SourcePropertyName,");
            builder.AppendLine("TargetContentId,");
            builder.AppendLine("TargetPropertyName,");
            builder.AppendLine("ContentIssueType");
            builder.AppendLine($"FROM {TableName}");
            builder.AppendLine("WHERE Id = @contentIssueId");
            builder.AppendLine(")");

            builder.AppendLine("SELECT TOP 1 target.*");
            builder.AppendLine($"FROM {TableName} AS target");
            // Every key column is compared with plain equality, so an anchor with NULL in any of
            // them matches no row; ProviderName is not part of this key.
            builder.AppendLine("INNER JOIN AnchorIssue AS anchor");
            builder.AppendLine("ON  target.SourceContent = anchor.SourceContent");
            builder.AppendLine("AND target.OwnerContentId = anchor.OwnerContentId");
            builder.AppendLine("AND target.SourcePropertyName = anchor.SourcePropertyName");
            builder.AppendLine("AND target.TargetPropertyName = anchor.TargetPropertyName");
            builder.AppendLine("AND target.TargetContentId = anchor.TargetContentId");
            builder.AppendLine("AND target.ContentIssueType = anchor.ContentIssueType");
            // If targetLanguage equals the anchor's own OwnerContentLanguage, the anchor itself
            // can be returned.
            builder.AppendLine("WHERE target.OwnerContentLanguage = @targetLanguage");

            var dictionary = new Dictionary<string, object>
            {
                { "contentIssueId", contentIssueId },
                { "targetLanguage", targetLanguage },
            };

            return GetAsync(builder.ToString(), dictionary);
        }

        /// <summary>
        /// Returns issues whose type is in contentIssueTypes, optionally narrowed to one site
        /// profile, to issues without a suggestion, and to issues with at least one unresolved page
        /// mapping. An empty type array returns an empty list without querying.
        /// </summary>
        public Task<List<ContentIssue>> GetManyAsync(
            ContentIssueType[] contentIssueTypes,
            Guid? siteProfileId = null,
            bool selectEmptySuggestedText = false,
            bool excludeResolved = false)
        {
            var wheres = new List<string>();

            if (contentIssueTypes.Length == 0)
            {
                return Task.FromResult(new List<ContentIssue>());
            }

            var query = new StringBuilder();

            // An issue can be mapped to several issue pages, so keeping mapping rows with
            // IsResolved = 0 would repeat it once per unresolved mapping; DISTINCT folds those
            // into one row. The issue's own Status column is not consulted in this branch.
            if (excludeResolved)
            {
                query.AppendLine("SELECT DISTINCT i.* FROM tblDorvatixAiToolsContentIssue i ");

                query.AppendLine("INNER JOIN tblDorvatixAiToolsIssuePageContentIssue pi ");
                query.AppendLine("ON i.Id = pi.ContentIssueId ");

                wheres.Add("pi.IsResolved = 0");
            }
            else
            {
                query.AppendLine("SELECT i.* FROM tblDorvatixAiToolsContentIssue i ");
            }

            // BuildSqlWhereIn creates the parameter dictionary; the site filter below adds to that
            // same dictionary, so this call must come first.
            var sqlWhereIn = BuildSqlWhereIn(
                $"i.{nameof(ContentIssue.ContentIssueType)}",
                contentIssueTypes.Select(x => (int)x).ToList(),
                out var parameters);
            wheres.Add($"({sqlWhereIn})");

            if (siteProfileId.HasValue)
            {
                wheres.Add($"(i.{nameof(ContentIssue.SiteProfileId)} = @SiteProfileId)");
                parameters.Add(nameof(ContentIssue.SiteProfileId), siteProfileId);
            }

            // Matches both NULL and the empty string, so an issue whose suggestion was cleared to
            // '' still counts as lacking one.
            if (selectEmptySuggestedText)
            {
                wheres.Add($"(i.{nameof(ContentIssue.SuggestedText)} IS NULL OR i.{nameof(ContentIssue.SuggestedText)}='') ");
            }

            // At this point wheres always holds the type clause, so a WHERE is always written.
            query.AppendLine(wheres.Count > 0 ? "WHERE " + string.Join(" AND ", wheres) : string.Empty);


            return base.ProjectManyAsync<ContentIssue>(query.ToString(), parameters);
        }

        /// <summary>
        /// Optimised query for scans: only fetches the <c>_scanColumns</c> subset.
        /// </summary>
        public Task<List<ContentIssue>> GetManyForScanAsync(ContentIssueType[] contentIssueTypes, Guid siteProfileId)
        {
            // Otherwise both the type filter and the site profile filter always apply.
            if (contentIssueTypes.Length == 0)
            {
                return Task.FromResult(new List<ContentIssue>());
            }

            var sqlWhereIn = BuildSqlWhereIn(
                $"i.{nameof(ContentIssue.ContentIssueType)}",
                contentIssueTypes.Select(x => (int)x).ToList(),
                out var parameters);

            parameters.Add(nameof(ContentIssue.SiteProfileId), siteProfileId);

            // Produces text such as "i.Id, i.SourceContent, ..." in the order of _scanColumns.
            var cols = string.Join(", ", _scanColumns.Select(c => $"i.{c}"));
            var sql = $"""
                SELECT {cols}
                FROM {TableName} i
                WHERE ({sqlWhereIn}) AND i.{nameof(ContentIssue.SiteProfileId)} = @{nameof(ContentIssue.SiteProfileId)}
                """;

            return base.ProjectManyAsync<ContentIssue>(sql, parameters);
        }

        /// <summary>
        /// Returns issues that carry a non-empty suggestion and whose Status is not Resolved. The
        /// site filter goes through the site profile's SiteDefinitionId, and a null, empty or
        /// whitespace language turns the language filter off. An empty type array returns an empty
        /// list without querying.
        /// </summary>
        public Task<List<ContentIssue>> GetManyAsync(Guid? siteDefinitionId, string language, params ContentIssueType[] contentIssueTypes)
        {
            var wheres = new List<string>();

            if (contentIssueTypes.Length == 0)
            {
                return Task.FromResult(new List<ContentIssue>());
            }

            var sqlWhereIn = BuildSqlWhereIn(
                nameof(ContentIssue.ContentIssueType),
                contentIssueTypes.Select(x => (int)x).ToList(),
                out var parameters);

            wheres.Add($"({sqlWhereIn})");

            var query = new StringBuilder("SELECT i.* FROM tblDorvatixAiToolsContentIssue i ");
            // The site profile table is joined only when a site is given; the key from
            // nameof(SiteProfile.SiteDefinitionId) must stay equal to the @SiteDefinitionId
            // placeholder.
            if (siteDefinitionId.HasValue)
            {
                query.AppendLine("INNER JOIN tblDorvatixAiToolsSiteProfile s ");
                query.AppendLine("ON i.SiteProfileId = s.Id ");
                wheres.Add($"s.SiteDefinitionId = @SiteDefinitionId");
                parameters.Add(nameof(SiteProfile.SiteDefinitionId), siteDefinitionId);
            }

            if (!string.IsNullOrWhiteSpace(language))
            {
                wheres.Add($"i.{nameof(ContentIssue.OwnerContentLanguage)} = @{nameof(ContentIssue.OwnerContentLanguage)}");
                parameters.Add(nameof(ContentIssue.OwnerContentLanguage), language);
            }

            wheres.Add($"i.{nameof(ContentIssue.SuggestedText)} IS NOT NULL AND i.{nameof(ContentIssue.SuggestedText)}!=''");

            // Resolution here is judged by the issue's Status column, not by the per-page
            // IsResolved flags.
            wheres.Add($"i.{nameof(ContentIssue.Status)} != {(int)ContentIssueStatus.Resolved}");
            var where = wheres.Count > 0 ? " WHERE " + string.Join(" AND ", wheres) : string.Empty;
            query.AppendLine(where);

            return base.ProjectManyAsync<ContentIssue>(query.ToString(), parameters);
        }

        /// <summary>
        /// Returns the issues mapped to one issue page whose type is in contentIssueTypes; an empty
        /// type array returns an empty list without querying.
        /// </summary>
        public async Task<List<ContentIssue>> GetManyByIssuePageAsync(Guid issuePageId, params ContentIssueType[] contentIssueTypes)
        {
            if (contentIssueTypes.Length == 0)
            {
                return [];
            }

            var query = new StringBuilder("SELECT i.* ");
            query.AppendLine("FROM tblDorvatixAiToolsContentIssue i ");
            query.AppendLine("INNER JOIN tblDorvatixAiToolsIssuePageContentIssue c ON i.Id = c.ContentIssueId ");
            query.AppendLine("INNER JOIN tblDorvatixAiToolsIssuePage p ON p.Id = c.IssuePageId ");
            query.AppendLine("WHERE p.Id = @Id ");

            var sqlWhereIn = BuildSqlWhereIn(
                nameof(ContentIssue.ContentIssueType),
                contentIssueTypes.Select(x => (int)x).ToList(),
                out var parameters);

            // The "Id" key is added to the dictionary that BuildSqlWhereIn created and binds the
            // @Id placeholder written above.
            parameters.Add("Id", issuePageId);
            query.AppendLine($" AND {sqlWhereIn}");

            return await ProjectManyAsync<ContentIssue>(query.ToString(), parameters);
        }

        /// <summary>
        /// Returns the issues on the given pages plus every issue sharing their identity key, once
        /// for each page such an issue is mapped to. IssuePageId is the page of that mapping,
        /// SourceIssuePageId the requested page the direct issue came from, and IsRelated marks
        /// rows that are not the direct issue. Empty types or page ids return an empty list.
        /// </summary>
        public async Task<List<ContentIssueProjected>> GetManyAndRelatedByIssuePagesAsync(
            IEnumerable<Guid> issuePageIds,
            params ContentIssueType[] contentIssueTypes)
        {
            if (contentIssueTypes.Length == 0 || !issuePageIds.Any())
            {
                return [];
            }

            var sqlQuery = new StringBuilder();

            // No take or isResolved is passed, so the builder writes a plain SELECT without a WITH
            // of its own, which could not be nested inside this CTE.
            sqlQuery.AppendLine("WITH DirectIssues AS (");
            BuildContentIssuesQueryByIssuePageIds(
                sqlQuery,
                issuePageIds,
                contentIssueTypes,
                out var parameters);
            sqlQuery.AppendLine(")");

            sqlQuery.AppendLine("SELECT");
            sqlQuery.AppendLine("ri.*,");
            sqlQuery.AppendLine("ipci.IssuePageId,");
            sqlQuery.AppendLine("di.SourceIssuePageId,");
            // A direct issue joins to itself through the key, giving IsRelated 0; every other
            // issue with the same key gets 1. For example, an issue on page A whose counterpart is
            // mapped to page B yields a row for A with IsRelated 0 and a row for B with IsRelated
            // 1, both with SourceIssuePageId A.
            sqlQuery.AppendLine("CAST(CASE WHEN ri.Id = di.Id THEN 0 ELSE 1 END AS BIT) AS IsRelated");
            sqlQuery.AppendLine("FROM DirectIssues di");
            sqlQuery.AppendLine("INNER JOIN tblDorvatixAiToolsContentIssue ri");
            sqlQuery.AppendLine("ON  di.SourceContent = ri.SourceContent");
            sqlQuery.AppendLine("AND di.OwnerContentId = ri.OwnerContentId");
            sqlQuery.AppendLine("AND di.SourcePropertyName = ri.SourcePropertyName");
            sqlQuery.AppendLine("AND di.TargetPropertyName = ri.TargetPropertyName");
            sqlQuery.AppendLine("AND di.TargetContentId = ri.TargetContentId");
            sqlQuery.AppendLine("AND di.ContentIssueType = ri.ContentIssueType");
            // ProviderName may be NULL, and NULL = NULL is not true in SQL, so the IS NULL pair
            // lets two provider-less issues count as the same.
            sqlQuery.AppendLine("AND ((di.ProviderName = ri.ProviderName) OR (di.ProviderName IS NULL AND ri.ProviderName IS NULL))");
            // Each related issue is joined to all of its page mappings, not only to the requested
            // pages, so rows for pages outside issuePageIds can appear.
            sqlQuery.AppendLine("INNER JOIN tblDorvatixAiToolsIssuePageContentIssue ipci");
            sqlQuery.AppendLine("ON ipci.ContentIssueId = ri.Id");

            // Uses the same "contentIssueType" prefix as the CTE builder and discards the
            // parameters generated here; only the dictionary returned by the builder is sent with
            // the query.
            var contentTypesWhere = BuildSqlWhereIn(
                "di.ContentIssueType",
                contentIssueTypes.Select(x => (int)x),
                out _,
                "contentIssueType");
            sqlQuery.AppendLine($"WHERE {contentTypesWhere}");

            return await ProjectManyAsync<ContentIssueProjected>(sqlQuery.ToString(), parameters);
        }

        /// <summary>
        /// Returns one row per mapping between the requested pages and their issues of the given
        /// types, with the mapping's page id and IsResolved projected. take and isResolved are
        /// applied in a candidate CTE; take counts issues, so an issue on several pages can still
        /// yield several rows.
        /// </summary>
        public async Task<List<ContentIssueProjected>> GetManyByIssuePagesAsync(
            IEnumerable<Guid> issuePageIds,
            ContentIssueType[] contentIssueTypes,
            int? take = null,
            CancellationToken cancellationToken = default,
            bool? isResolved = null)
        {
            // Repeated page ids are dropped so they do not produce repeated IN parameters, and the
            // sequence is enumerated only once from here on.
            var normalizedIssuePageIds = issuePageIds.Distinct().ToArray();
            if (normalizedIssuePageIds.Length == 0)
            {
                return [];
            }

            if (contentIssueTypes.Length == 0)
            {
                return [];
            }

            var sqlQuery = new StringBuilder();
            BuildContentIssuesQueryByIssuePageIds(
                sqlQuery,
                normalizedIssuePageIds,
                contentIssueTypes,
                out var parameters,
                take,
                isResolved);

            return await ProjectManyAsync<ContentIssueProjected>(sqlQuery.ToString(), parameters, cancellationToken);
        }

        /// <summary>
        /// Writes a query selecting ci.* with map.IssuePageId (as both SourceIssuePageId and
        /// IssuePageId) and map.IsResolved for issues of the given types mapped to the given pages,
        /// and returns its parameters through the out argument. When take is positive or isResolved
        /// is set, a CandidateIssues CTE comes first and the result is inner-joined to it;
        /// otherwise only the plain SELECT is written, so callers can wrap it in their own CTE.
        /// </summary>
        private void BuildContentIssuesQueryByIssuePageIds(
            StringBuilder sqlQuery,
            IEnumerable<Guid> issuePageIds,
            ContentIssueType[] contentIssueTypes,
            out Dictionary<string, object> parameters,
            int? take = null,
            bool? isResolved = null)
        {
            // The same filters go into both the CTE and the outer query; both use the ip and ci
            // aliases, so the text is valid in either place and binds the same parameters.
            var filters = new List<StringBuilder>();

            var issuePageFilter = BuildSqlWhereIn(
                "ip.Id",
                issuePageIds,
                out parameters,
                "issuePageId");

            if (issuePageFilter.Length > 0)
            {
                filters.Add(issuePageFilter);
            }

            var whereIn = BuildSqlWhereIn(
                "ci.ContentIssueType",
                contentIssueTypes.Select(x => (int)x),
                out var typeParameters,
                "contentIssueType");

            if (whereIn.Length > 0)
            {
                filters.Add(whereIn);
            }

            // A take of zero or less counts as no limit, so the CTE is written only for a real
            // limit or a resolution filter.
            var hasCandidateSelection = (take is > 0) || isResolved.HasValue;
            if (hasCandidateSelection)
            {
                sqlQuery.AppendLine("WITH CandidateIssues AS (");
                sqlQuery.Append("SELECT ");
                if (take is > 0)
                {
                    sqlQuery.Append($"TOP ({take.Value}) ");
                }

                sqlQuery.AppendLine("ci.Id");
                sqlQuery.AppendLine("FROM tblDorvatixAiToolsIssuePage ip");
                sqlQuery.AppendLine("INNER JOIN tblDorvatixAiToolsIssuePageContentIssue map");
                sqlQuery.AppendLine("ON ip.Id = map.IssuePageId");
                sqlQuery.AppendLine($"INNER JOIN {TableName} ci");
                sqlQuery.AppendLine("ON map.ContentIssueId = ci.Id");

                AppendFilters(sqlQuery, filters);

                // Grouping by issue id makes each issue a single candidate however many requested
                // pages it is mapped to, so TOP counts issues rather than mapping rows.
                sqlQuery.AppendLine("GROUP BY ci.Id");

                // isResolved true keeps issues whose every mapping to the requested pages is
                // resolved; false keeps issues with at least one unresolved mapping. For an issue
                // on three requested pages with two mappings resolved, COUNT(*) is 3 and the
                // resolved sum is 2, so it fails the true test and passes the false one.
                if (isResolved.HasValue)
                {
                    var resolvedColumn = $"map.{nameof(ContentIssueProjected.IsResolved)}";
                    var groupedCondition = isResolved.Value
                        ? $"COUNT(*) = SUM(CASE WHEN {resolvedColumn} = 1 THEN 1 ELSE 0 END)"
                        : $"SUM(CASE WHEN {resolvedColumn} = 0 THEN 1 ELSE 0 END) > 0";

                    sqlQuery.AppendLine($"HAVING {groupedCondition}");
                }

                // TOP needs an order to pick the same issues on every call; ordering by ci.Id
                // makes the chosen set and the outer order repeatable.
                if (take is > 0)
                {
                    sqlQuery.AppendLine("ORDER BY ci.Id");
                }

                sqlQuery.AppendLine(")");
            }

            sqlQuery.Append("SELECT ");

            sqlQuery.AppendLine();
            sqlQuery.AppendLine("ci.*,");
            sqlQuery.AppendLine($"map.IssuePageId as {nameof(ContentIssueProjected.SourceIssuePageId)},");
            sqlQuery.AppendLine($"map.IssuePageId,");
            sqlQuery.AppendLine($"map.IsResolved AS {nameof(ContentIssueProjected.IsResolved)}");
            sqlQuery.AppendLine("FROM tblDorvatixAiToolsIssuePage ip");
            sqlQuery.AppendLine("INNER JOIN tblDorvatixAiToolsIssuePageContentIssue map");
            sqlQuery.AppendLine("ON ip.Id = map.IssuePageId");
            sqlQuery.AppendLine($"INNER JOIN {TableName} ci");
            sqlQuery.AppendLine("ON map.ContentIssueId = ci.Id");

            // The outer query returns every mapping row of each candidate to the requested pages,
            // which is why it reuses the CTE's filter list below.
            if (hasCandidateSelection)
            {
                sqlQuery.AppendLine("INNER JOIN CandidateIssues candidates ON candidates.Id = ci.Id");
            }

            AppendFilters(sqlQuery, filters);

            if (hasCandidateSelection)
            {
                sqlQuery.AppendLine("ORDER BY ci.Id");
            }

            // Merges the type-filter parameters into the page-id dictionary so the out parameter
            // carries every value the text refers to.
            DictionaryExtensions.Merge(parameters, typeParameters);
        }

        /// <summary>
        /// string.Join calls ToString on each StringBuilder, giving "WHERE" followed by the filters
        /// joined with AND; an empty list writes no WHERE.
        /// </summary>
        private static void AppendFilters(StringBuilder sqlQuery, IReadOnlyCollection<StringBuilder> filters)
        {
            if (filters.Count > 0)
            {
                sqlQuery.AppendLine("WHERE");
                sqlQuery.AppendLine(string.Join(" AND ", filters));
            }
        }

        /// <summary>
        /// Returns every issue in the given owner language, with no type, site or status filter.
        /// </summary>
        public Task<List<ContentIssue>> GetManyByLanguageAsync(string language)
        {
            const string where = $"WHERE {nameof(ContentIssue.OwnerContentLanguage)} = @{nameof(ContentIssue.OwnerContentLanguage)}";
            var parameters = new Dictionary<string, object>
            { { nameof(ContentIssue.OwnerContentLanguage), language } };

            return GetManyAsync(where, parameters);
        }

        /// <summary>
        /// Pages issues of the requested language and category. The site profile join adds no
        /// condition of its own but drops issues whose SiteProfileId matches no profile.
        /// </summary>
        public Task<(List<ContentIssue> Items, PaginationData PaginationData)> PaginateByLanguageAsync(ListContentIssuesInput input, bool excludeEmptySuggestedText, bool includeResolved, bool includeExisting)
        {
            var query = new StringBuilder("SELECT i.* FROM tblDorvatixAiToolsContentIssue i ");

            query.AppendLine("INNER JOIN tblDorvatixAiToolsSiteProfile s ");
            query.AppendLine("ON i.SiteProfileId = s.Id ");

            query.AppendLine($"WHERE i.{nameof(ContentIssue.OwnerContentLanguage)} = @{nameof(ContentIssue.OwnerContentLanguage)}");

            // Filtering is applied only if the clause has content, so a category with no issue
            // types adds no type filter.
            var sqlWhereIn = BuildSqlWhereIn(
                $"i.{nameof(ContentIssue.ContentIssueType)}",
                input.Category.ToContentIssueTypes().Select(x => (int)x).ToList(),
                out var parameters);

            if (sqlWhereIn.Length > 0)
            {
                query.AppendLine($" AND {sqlWhereIn}");
            }

            // Only when both flags are true (& evaluates both sides but gives the same result as
            // &&) do Existing issues pass regardless of suggestion while others still need one.
            // Every other combination requires non-NULL SuggestedText for all issues, so with
            // excludeEmptySuggestedText false and includeExisting true an Existing issue without
            // text is left out. Only NULL is tested, so an empty string passes.
            if (excludeEmptySuggestedText & includeExisting)
            {
                query.Append(
                    $" AND (i.{nameof(ContentIssue.GenerationType)} = {(int)ContentIssueGenerationType.Existing}");
                query.AppendLine(
                    $" OR (i.{nameof(ContentIssue.SuggestedText)} IS NOT NULL AND i.{nameof(ContentIssue.GenerationType)} != {(int)ContentIssueGenerationType.Existing})) ");
            }
            else
            {
                query.AppendLine($" AND i.{nameof(ContentIssue.SuggestedText)} IS NOT NULL");
            }

            if (!includeResolved)
            {
                query.AppendLine(
                    $" AND i.{nameof(ContentIssue.Status)} != {(int)ContentIssueStatus.Resolved} ");
            }

            // With includeExisting false, Existing issues are removed whatever the suggested-text
            // branch above allowed.
            if (!includeExisting)
            {
                query.AppendLine(
                    $" AND i.{nameof(ContentIssue.GenerationType)} != {(int)ContentIssueGenerationType.Existing} ");
            }

            // Added to the dictionary BuildSqlWhereIn created; input.Language feeds the
            // @OwnerContentLanguage placeholder.
            parameters.Add(nameof(ContentIssue.OwnerContentLanguage), input.Language);
            // BuildOrderBy prefixes columns with the alias i, matching the alias used in this
            // query.
            var orderBy = BuildOrderBy(input.SortBy, input.SortDesc);

            return PaginateAsync(query.ToString(), orderBy, parameters, input.Page, input.ItemsPerPage);
        }

        /// <summary>
        /// Same filters as PaginateByLanguageAsync, narrowed to one site through the site profile's
        /// SiteDefinitionId.
        /// </summary>
        public Task<(List<ContentIssue> Items, PaginationData PaginationData)> PaginateByLanguageAndSiteAsync(ListContentIssuesInput input, bool excludeEmptySuggestedText, bool includeResolved, bool includeExisting)
        {
            var query = new StringBuilder("SELECT i.* FROM tblDorvatixAiToolsContentIssue i ");

            query.AppendLine("INNER JOIN tblDorvatixAiToolsSiteProfile s ");
            query.AppendLine("ON i.SiteProfileId = s.Id ");

            query.AppendLine("WHERE ");
            query.AppendLine($"i.{nameof(ContentIssue.OwnerContentLanguage)} = @{nameof(ContentIssue.OwnerContentLanguage)} AND ");
            query.AppendLine($"s.{nameof(SiteProfile.SiteDefinitionId)} = @{nameof(SiteProfile.SiteDefinitionId)} ");

            var sqlWhereIn = BuildSqlWhereIn(
                $"i.{nameof(ContentIssue.ContentIssueType)}",
                input.Category.ToContentIssueTypes().Select(x => (int)x).ToList(),
                out var parameters);

            if (sqlWhereIn.Length > 0)
            {
                query.AppendLine($" AND {sqlWhereIn}");
            }

            if (excludeEmptySuggestedText & includeExisting)
            {
                query.Append(
                    $" AND (i.{nameof(ContentIssue.GenerationType)} = {(int)ContentIssueGenerationType.Existing}");
                query.AppendLine(
                    $" OR (i.{nameof(ContentIssue.SuggestedText)} IS NOT NULL AND i.{nameof(ContentIssue.GenerationType)} != {(int)ContentIssueGenerationType.Existing})) ");
            }
            else
            {
                query.AppendLine($" AND i.{nameof(ContentIssue.SuggestedText)} IS NOT NULL");
            }

            if (!includeResolved)
            {
                query.AppendLine(
                    $" AND i.{nameof(ContentIssue.Status)} != {((int)ContentIssueStatus.Resolved)} ");
            }

            if (!includeExisting)
            {
                query.AppendLine(
                    $" AND i.{nameof(ContentIssue.GenerationType)} != {(int)ContentIssueGenerationType.Existing} ");
            }

            var orderBy = BuildOrderBy(input.SortBy, input.SortDesc);

            parameters.Add(nameof(ContentIssue.OwnerContentLanguage), input.Language);
            // nameof(input.SiteDefinitionId) yields "SiteDefinitionId", which matches the
            // @SiteDefinitionId placeholder written above.
            parameters.Add(nameof(input.SiteDefinitionId), input.SiteDefinitionId);

            return PaginateAsync(query.ToString(), orderBy, parameters, input.Page, input.ItemsPerPage);
        }

        /// <summary>
        /// Returns an issue with identical non-NULL source content, a suggestion and AI generation
        /// type; returns null without querying when SourceContent is null.
        /// </summary>
        public Task<ContentIssue> FindSimilarContentIssueAsync(ContentIssue contentIssue)
        {
            if (contentIssue.SourceContent is null)
            {
                return Task.FromResult<ContentIssue>(null);
            }

            var query = new StringBuilder("SELECT TOP 1 * FROM tblDorvatixAiToolsContentIssue ");
            query.AppendLine("WHERE ");
            query.AppendLine($"{nameof(ContentIssue.SuggestedText)} IS NOT NULL ");
            query.AppendLine($"AND {nameof(ContentIssue.SourceContent)} IS NOT NULL ");
            query.AppendLine($"AND {nameof(ContentIssue.SourceContent)} = @{nameof(contentIssue.SourceContent)} ");
            query.AppendLine($"AND {nameof(ContentIssue.OwnerContentLanguage)} = @{nameof(contentIssue.OwnerContentLanguage)} ");
            query.AppendLine($"AND {nameof(ContentIssue.GenerationType)} = @{nameof(contentIssue.GenerationType)} ");

            // The @OwnerContentLanguage parameter is fed from MainLanguage, not
            // OwnerContentLanguage, so the match is sought among issues owned in the main
            // language.
            var parameters = new Dictionary<string, object>
            {
                { nameof(contentIssue.SourceContent), contentIssue.SourceContent },
                { nameof(contentIssue.OwnerContentLanguage), contentIssue.MainLanguage },
                { nameof(contentIssue.GenerationType), ContentIssueGenerationType.Ai },
            };

            return GetAsync(query.ToString(), parameters);
        }

        /// <summary>
        /// Returns the issues with the given ids, or an empty list without querying when none are
        /// given; ids is enumerated twice, so a lazy sequence runs twice.
        /// </summary>
        public async Task<List<ContentIssue>> GetListByIdsAsync(IEnumerable<Guid> ids)
        {
            if (!ids.Any())
            {
                return [];
            }

            var sqlWhereIn = BuildSqlWhereIn(nameof(ContentIssue.Id), ids.ToList(), out var parameters);

            return await GetManyAsync($"WHERE {sqlWhereIn}", parameters);
        }

        /// <summary>
        /// Counts issues whose Status is Unresolved per issue type, reading the issue's Status
        /// column rather than page mappings. If the IN clause is empty every type is counted; types
        /// without unresolved issues do not appear in the result.
        /// </summary>
        public Task<List<ContentIssueCountProjected>> CountUnresolvedIssuesAsync(ContentIssueType[] contentIssueTypes)
        {
            var sqlWhereIn = BuildSqlWhereIn(
                nameof(ContentIssue.ContentIssueType),
                contentIssueTypes.Select(x => (int)x).ToList(),
                out var parameters);

            var sql = new StringBuilder($"SELECT {nameof(ContentIssue.ContentIssueType)}, ");
            sql.Append($"COUNT(*) AS {nameof(ContentIssueCountProjected.ContentIssueTypeCount)} FROM {TableName} ");
            sql.Append($"WHERE {nameof(ContentIssue.Status)} = {((int)ContentIssueStatus.Unresolved)} ");

            if (sqlWhereIn.Length > 0)
            {
                sql.Append($"AND {sqlWhereIn} ");
            }

            sql.Append($"GROUP BY {nameof(ContentIssue.ContentIssueType)} ");

            return ProjectManyAsync<ContentIssueCountProjected>(sql.ToString(), parameters);
        }

        /// <summary>
        /// Summarises one site and language into issue counts per type, work bucket and resolution
        /// state. The CTEs form a chain: issues in scope, mapping counts per issue, a resolution
        /// state per issue, then a work bucket per issue, and the final select groups and counts
        /// them.
        /// </summary>
        public Task<List<ContentIssueSummaryProjected>> GetContentIssueSummaryAsync(
            Guid siteDefinitionId,
            string language,
            CancellationToken cancellationToken = default)
        {
            var sqlQuery = new StringBuilder();

            sqlQuery.AppendLine("WITH ScopedIssues AS (");
            sqlQuery.AppendLine("    SELECT ci.*");
            sqlQuery.AppendLine("    FROM tblDorvatixAiToolsContentIssue ci");
            sqlQuery.AppendLine("    INNER JOIN tblDorvatixAiToolsSiteProfile sp");
            sqlQuery.AppendLine("        ON ci.SiteProfileId = sp.Id");
            sqlQuery.AppendLine("    WHERE sp.SiteDefinitionId = @siteDefinitionId");
            sqlQuery.AppendLine($"        AND ci.{nameof(ContentIssue.OwnerContentLanguage)} = @language");
            // Mappings count only on issue pages of the same site whose page Language equals
            // @language, so mappings on other sites' or languages' pages do not affect the state.
            sqlQuery.AppendLine("), ResolutionByIssue AS (");
            sqlQuery.AppendLine("    SELECT map.ContentIssueId,");
            sqlQuery.AppendLine("        COUNT(*) AS MappingCount,");
            sqlQuery.AppendLine("        SUM(CASE WHEN map.IsResolved = 1 THEN 1 ELSE 0 END) AS ResolvedCount,");
            sqlQuery.AppendLine("        SUM(CASE WHEN map.IsResolved = 0 THEN 1 ELSE 0 END) AS UnresolvedCount");
            sqlQuery.AppendLine("    FROM tblDorvatixAiToolsIssuePageContentIssue map");
            sqlQuery.AppendLine("    INNER JOIN tblDorvatixAiToolsIssuePage ip");
            sqlQuery.AppendLine("        ON map.IssuePageId = ip.Id");
            sqlQuery.AppendLine("    INNER JOIN tblDorvatixAiToolsSiteProfile sp");
            sqlQuery.AppendLine("        ON ip.SiteProfileId = sp.Id");
            sqlQuery.AppendLine("    WHERE sp.SiteDefinitionId = @siteDefinitionId");
            sqlQuery.AppendLine("        AND ip.Language = @language");
            sqlQuery.AppendLine("    GROUP BY map.ContentIssueId");
            sqlQuery.AppendLine("), ResolvedIssues AS (");
            sqlQuery.AppendLine("    SELECT ci.*,");
            sqlQuery.AppendLine("        CASE");
            // No counted mappings gives 'unknown'; both resolved and unresolved mappings give
            // 'conflict'; only unresolved ones give 'unresolved'; otherwise all are resolved. For
            // example, ResolvedCount 1 and UnresolvedCount 2 gives 'conflict'.
            sqlQuery.AppendLine("            WHEN resolution.MappingCount IS NULL THEN 'unknown'");
            sqlQuery.AppendLine("            WHEN resolution.ResolvedCount > 0 AND resolution.UnresolvedCount > 0 THEN 'conflict'");
            sqlQuery.AppendLine("            WHEN resolution.UnresolvedCount > 0 THEN 'unresolved'");
            sqlQuery.AppendLine("            ELSE 'resolved'");
            sqlQuery.AppendLine("        END AS ResolutionState");
            sqlQuery.AppendLine("    FROM ScopedIssues ci");
            sqlQuery.AppendLine("    LEFT JOIN ResolutionByIssue resolution");
            sqlQuery.AppendLine("        ON ci.Id = resolution.ContentIssueId");
            sqlQuery.AppendLine("), ClassifiedIssues AS (");
            sqlQuery.AppendLine("    SELECT ri.ContentIssueType,");
            sqlQuery.AppendLine("        ri.ResolutionState,");
            sqlQuery.AppendLine("        CASE");
            // CASE stops at the first match, so order decides the bucket: an unknown or
            // conflicting state, or a Status or non-NULL GenerationType outside the listed values,
            // always lands in needs_verification before any other test.
            sqlQuery.AppendLine($"            WHEN ri.ResolutionState IN ('conflict', 'unknown') OR ri.{nameof(ContentIssue.Status)} NOT IN ({(int)ContentIssueStatus.Unresolved}, {(int)ContentIssueStatus.OnHold}, {(int)ContentIssueStatus.Resolved}) OR (ri.{nameof(ContentIssue.GenerationType)} IS NOT NULL AND ri.{nameof(ContentIssue.GenerationType)} NOT IN ({(int)ContentIssueGenerationType.Manual}, {(int)ContentIssueGenerationType.Ai}, {(int)ContentIssueGenerationType.Existing}, {(int)ContentIssueGenerationType.Translation})) THEN 'needs_verification'");
            sqlQuery.AppendLine("            WHEN ri.ResolutionState = 'resolved' THEN 'resolved'");
            // Reached only when the mappings are not all resolved, so a Resolved Status the pages
            // disagree with needs verification; for example, Status Resolved with one unresolved
            // mapping gives state 'unresolved' and bucket needs_verification.
            sqlQuery.AppendLine($"            WHEN ri.{nameof(ContentIssue.Status)} = {(int)ContentIssueStatus.Resolved} THEN 'needs_verification'");
            sqlQuery.AppendLine($"            WHEN ri.{nameof(ContentIssue.Status)} = {(int)ContentIssueStatus.OnHold} THEN 'on_hold'");
            sqlQuery.AppendLine($"            WHEN ri.{nameof(ContentIssue.GenerationType)} = {(int)ContentIssueGenerationType.Existing} THEN 'needs_verification'");
            // TRIM makes a whitespace-only suggestion count as not prepared; an issue with text
            // that passed every earlier test ends in awaiting_review.
            sqlQuery.AppendLine(
                $"            WHEN (ri.{nameof(ContentIssue.SuggestedText)} IS NULL OR TRIM(ri.{nameof(ContentIssue.SuggestedText)}) = '') THEN 'not_prepared'");
            sqlQuery.AppendLine("            ELSE 'awaiting_review'");
            sqlQuery.AppendLine("        END AS WorkBucket");
            sqlQuery.AppendLine("    FROM ResolvedIssues ri");
            sqlQuery.AppendLine(")");
            // ScopedIssues holds each issue once, so each output row counts issues rather than
            // mappings.
            sqlQuery.AppendLine($"SELECT {nameof(ContentIssue.ContentIssueType)}, WorkBucket, ResolutionState,");
            sqlQuery.AppendLine($"    COUNT(*) AS {nameof(ContentIssueSummaryProjected.RecordCount)}");
            sqlQuery.AppendLine("FROM ClassifiedIssues");
            sqlQuery.AppendLine("GROUP BY ContentIssueType, WorkBucket, ResolutionState");

            var parameters = new Dictionary<string, object>
            {
                ["siteDefinitionId"] = siteDefinitionId,
                ["language"] = language,
            };

            return ProjectManyAsync<ContentIssueSummaryProjected>(
                sqlQuery.ToString(),
                parameters,
                cancellationToken);
        }

        /// <summary>
        /// Builds the ORDER BY for the paging methods from a caller's sort key; both branches end
        /// with i.Id DESC as a tie-breaker so page boundaries stay stable.
        /// </summary>
        internal static string BuildOrderBy(string sortBy, bool sortDesc)
        {
            var column = SqlSortColumn.Resolve(sortBy, SortableColumns);

            // The default puts non-Existing issues first (0 sorts before 1), then orders by
            // SiteProfileId, OwnerContentId and Id, all descending.
            if (column is null)
            {
                return
                    $"ORDER BY CASE WHEN i.{nameof(ContentIssue.GenerationType)} = {(int)ContentIssueGenerationType.Existing} THEN 1 ELSE 0 END, i.{nameof(ContentIssue.SiteProfileId)} DESC, i.{nameof(ContentIssue.OwnerContentId)} DESC, i.{nameof(ContentIssue.Id)} DESC";
            }

            // If Resolve returns Status and sortDesc is true, the result is "ORDER BY i.Status
            // DESC, i.Id DESC".
            var direction = sortDesc ? "DESC" : "ASC";
            return $"ORDER BY i.{column} {direction}, i.{nameof(ContentIssue.Id)} DESC";
        }
    }
}
