/*
 * Builds parameterised SQL text for issue-page rows and runs it through the base repository's
 * query, count, projection and delete helpers. The list, count and single-page reads share one
 * path: BuildIssuePageQueryBasedOnContentIssueTypes yields one row per page that has a matching
 * issue, BuildCte wraps it in the IssuePages common table expression with site, language and
 * search filters, and each caller then appends its own final SELECT. Other methods write
 * standalone queries that join site profiles, page-issue mappings and content issues. Parameter
 * dictionaries are built piece by piece and merged, so parameter names must not collide.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Tvp;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

/// <summary>
/// Repository for issue pages, built on Repository&lt;IssuePage&gt; with the injected executor.
/// TableName is used wherever a query names this table directly.
/// </summary>
internal class IssuePageRepository(IDbExecutor dbExecutor) : Repository<IssuePage>(dbExecutor), IIssuePageRepository
{
    /// <summary>
    /// Must match the "WITH IssuePages AS (" literal in BuildCte, because callers select from this
    /// name after the CTE text. Changing only one of them breaks every CTE query.
    /// </summary>
    private const string _cteName = "IssuePages";
    public override string TableName => "tblDorvatixAiToolsIssuePage";

    public Task<IssuePageProjected?> GetIssuePageAsync(
        Guid? issuePageId,
        string? language,
        ListInput input,
        ContentIssueType[] contentIssueTypes,
        params Guid[] siteDefinitionIds)
    {
        // Same as the full overload with resolved pages kept, so pages whose matching issues are
        // all resolved still appear.
        return this.GetIssuePageAsync(issuePageId, language, input, contentIssueTypes, excludeResolvedPage: false, siteDefinitionIds);
    }

    public Task<List<IssuePage>> GetBySiteProfileAsync(
        IEnumerable<Guid> siteProfileIds,
        ContentReference? contentReference = null,
        string? language = null,
        CancellationToken cancellationToken = default)
    {
        // Duplicate ids are removed first. An empty set returns an empty list without a database
        // call.
        var siteProfileIdArray = siteProfileIds.Distinct().ToArray();
        if (siteProfileIdArray.Length == 0)
        {
            return Task.FromResult(new List<IssuePage>());
        }

        var sqlQuery = BuildSqlWhereIn("SiteProfileId", siteProfileIdArray, out var parameters, "siteProfileId");
        if (contentReference != null)
        {
            // SQL equality is never true for NULL, so the extra OR clause lets a null provider in
            // the reference match rows whose ProviderName is NULL.
            _ = sqlQuery.Append(" AND ContentReferenceId = @ContentReferenceId");
            _ = sqlQuery.Append(" AND (ProviderName = @ProviderName");
            _ = sqlQuery.Append(" OR (ProviderName IS NULL AND @ProviderName IS NULL))");
            parameters.Add("ContentReferenceId", contentReference.ID);
            parameters.Add("ProviderName", contentReference.ProviderName);
        }
        // Only null skips the filter. An empty string still filters on Language = ''.
        if (language != null)
        {
            _ = sqlQuery.Append(" AND Language = @Language");
            parameters.Add("Language", language);
        }

        // The built text is a condition, not a full statement, and GetManyAsync receives it
        // together with the merged parameters.
        return GetManyAsync(sqlQuery.ToString(), parameters, cancellationToken);
    }

    public async Task<List<IssuePage>> GetByIdsAsync(
        IEnumerable<Guid> issuePageIds,
        CancellationToken cancellationToken = default)
    {
        // Empty Guids and duplicates are dropped, so an input of only Guid.Empty returns an empty
        // list without a query.
        var ids = issuePageIds.Where(id => id != Guid.Empty).Distinct().ToArray();
        if (ids.Length == 0)
        {
            return [];
        }

        // Ids are queried in chunks of 2000 and the results are concatenated in chunk order. For
        // example, 4500 ids run three queries with 2000, 2000 and 500 ids. Ids with no row are
        // simply absent from the result.
        const int batchSize = 2000;
        var all = new List<IssuePage>(ids.Length);

        foreach (var chunk in ids.Chunk(batchSize))
        {
            var sqlQuery = BuildSqlWhereIn("Id", chunk, out var parameters, "issuePageId");
            var rows = await GetManyAsync(sqlQuery.ToString(), parameters, cancellationToken);
            all.AddRange(rows);
        }

        return all;
    }


    /// <summary>
    /// Returns one page from the filtered, sorted list together with the ids of its neighbours.
    /// Returns null when no issue types are given, and also when the requested id is not in the
    /// list.
    /// </summary>
    public Task<IssuePageProjected?> GetIssuePageAsync(Guid? issuePageId,
        string language,
        ListInput input,
        ContentIssueType[] contentIssueTypes,
        bool excludeResolvedPage,
        params Guid[] siteDefinitionIds)
    {
        if (contentIssueTypes.Length == 0)
        {
            return Task.FromResult<IssuePageProjected?>(null);
        }

        // getDetail adds PreviousId, NextId and RowNumber, all computed over the same ordering
        // inside the CTE.
        var sqlQuery = BuildCte(
            siteDefinitionIds,
            language,
            input,
            contentIssueTypes,
            filteredPageReferences: null,
            getDetail: true,
            excludeResolvedPage,
            out var parameters);

        // The Id filter is applied outside the CTE, after LAG and LEAD have run over the whole
        // filtered list. Moving it inside would leave the chosen row with no neighbours.
        _ = sqlQuery.AppendLine("SELECT TOP 1 * ");
        _ = sqlQuery.AppendLine($"FROM {_cteName} ");
        if (issuePageId.HasValue)
        {
            _ = sqlQuery.AppendLine("WHERE Id = @Id");
            parameters.Add("Id", issuePageId);
        }
        else
        {
            // With no id given, the first row in sort order is returned.
            _ = sqlQuery.AppendLine("WHERE RowNumber = 1;");
        }

        return this.ProjectOneAsync<IssuePageProjected>(sqlQuery.ToString(), parameters);
    }

    public async Task<(List<IssuePageProjected> Data, PaginationData Pagination)> PaginateIssuePagesAsync(
    string language,
    ListInput listInput,
    ContentIssueType[] contentIssueTypes,
    IEnumerable<ContentReference>? filteredPageReferences,
    bool excludeResolvedPage,
    params Guid[] siteDefinitionIds)
    {
        // An empty type list returns no items and a default PaginationData without a query.
        if (contentIssueTypes.Length == 0)
        {
            return (new List<IssuePageProjected>(), new PaginationData());
        }

        var sqlQuery = BuildCte(siteDefinitionIds, language, listInput, contentIssueTypes, filteredPageReferences, getDetail: false, excludeResolvedPage, out var parameters);

        // The count text is taken from the builder before the SELECT lines are appended, so the
        // count covers the whole filtered list. The count and the page query share one parameter
        // dictionary.
        var sqlQueryCount = $"{sqlQuery} SELECT COUNT(Id) FROM {_cteName} ";
        var count = await CountAsync(sqlQueryCount, parameters);

        _ = sqlQuery.AppendLine("SELECT * ");
        _ = sqlQuery.AppendLine($"FROM {_cteName} ");

        // No alias here, because the outer SELECT reads the CTE's own columns rather than the
        // inner "ip" alias.
        var orderBy = BuildOrderBy(null, listInput.SortBy, listInput.SortDesc);
        _ = sqlQuery.AppendLine(orderBy);
        // Page is 1-based. Page 3 with 20 items per page gives OFFSET 40 ROWS FETCH NEXT 20 ROWS
        // ONLY.
        _ = sqlQuery.AppendLine($"OFFSET {(listInput.Page - 1) * listInput.ItemsPerPage} ROWS FETCH NEXT {listInput.ItemsPerPage} ROWS ONLY; ");

        var pages = await this.ProjectManyAsync<IssuePageProjected>(sqlQuery.ToString(), parameters);
        var paginationData = new PaginationData()
        {
            ItemsPerPage = listInput.ItemsPerPage,
            Page = listInput.Page,
            TotalCount = count,
        };

        return (pages, paginationData);
    }


    /// <summary>
    /// Lists pages of one site and language grouped by content reference, provider and language,
    /// with a total issue count and a count per issue type. isResolved null includes both resolved
    /// and unresolved mappings. offset and limit page through the grouped rows.
    /// </summary>
    public Task<List<ContentIssuePageListProjected>> ListPagesWithContentIssuesAsync(
        Guid siteDefinitionId,
        string language,
        ContentIssueType[] contentIssueTypes,
        bool? isResolved,
        int offset,
        int limit,
        CancellationToken cancellationToken = default)
    {
        if (contentIssueTypes.Length == 0)
        {
            return Task.FromResult(new List<ContentIssuePageListProjected>());
        }

        var query = new StringBuilder();
        var parameters = new Dictionary<string, object?>
        {
            ["siteDefinitionId"] = siteDefinitionId,
            ["language"] = language,
            ["offset"] = offset,
            ["limit"] = limit
        };

        // Issue types are cast to their integer values and deduplicated before they become IN
        // parameters.
        var issueTypeParams = BuildSqlWhereIn(
            "ci.ContentIssueType",
            [.. contentIssueTypes.Select(type => (int)type).Distinct()],
            out var issueTypeValues,
            "contentIssueType");
        parameters.Merge(issueTypeValues);

        _ = query.AppendLine("WITH PageIssueCounts AS (");
        _ = query.AppendLine("    SELECT");
        _ = query.AppendLine("        ip.ContentReferenceId,");
        _ = query.AppendLine("        ip.ProviderName,");
        _ = query.AppendLine("        ip.Language,");
        // A group can hold several issue-page rows. MAX picks one name, the highest in sort order,
        // when their names differ.
        _ = query.AppendLine("        MAX(ip.PageName) AS PageName,");
        // DISTINCT stops an issue that reaches the same group through more than one join path from
        // being counted twice.
        _ = query.AppendLine("        COUNT(DISTINCT ci.Id) AS TotalIssueCount,");
        // Only rows that pass the type filter are counted, so a type left out of contentIssueTypes
        // always reports 0. The last column has no trailing comma because FROM follows it.
        AppendIssueTypeCount(query, ContentIssueType.AltText, "AltTextIssueCount", appendComma: true);
        AppendIssueTypeCount(query, ContentIssueType.MetaTitle, "MetaTitleIssueCount", appendComma: true);
        AppendIssueTypeCount(query, ContentIssueType.MetaDescription, "MetaDescriptionIssueCount", appendComma: true);
        AppendIssueTypeCount(query, ContentIssueType.Faq, "FaqIssueCount", appendComma: false);
        _ = query.AppendLine("    FROM tblDorvatixAiToolsIssuePage ip");
        _ = query.AppendLine("    INNER JOIN tblDorvatixAiToolsSiteProfile sp ON ip.SiteProfileId = sp.Id");
        _ = query.AppendLine("    INNER JOIN tblDorvatixAiToolsIssuePageContentIssue map ON map.IssuePageId = ip.Id");
        _ = query.AppendLine("    INNER JOIN tblDorvatixAiToolsContentIssue ci ON ci.Id = map.ContentIssueId");
        _ = query.AppendLine("    WHERE sp.SiteDefinitionId = @siteDefinitionId");
        // The site profile, the issue page and the issue's owner language must all equal the
        // requested language.
        _ = query.AppendLine("        AND sp.Language = @language");
        _ = query.AppendLine("        AND ip.Language = @language");
        _ = query.AppendLine("        AND ci.OwnerContentLanguage = @language");
        _ = query.AppendLine($"        AND {issueTypeParams}");

        if (isResolved.HasValue)
        {
            parameters["isResolved"] = isResolved.Value;
            _ = query.AppendLine("        AND map.IsResolved = @isResolved");
        }

        _ = query.AppendLine("    GROUP BY");
        _ = query.AppendLine("        ip.ContentReferenceId,");
        _ = query.AppendLine("        ip.ProviderName,");
        _ = query.AppendLine("        ip.Language");
        _ = query.AppendLine("), PagedPages AS (");
        // COUNT(*) OVER() is evaluated before OFFSET/FETCH, so every returned row carries the
        // total number of grouped pages, not just the number on this page.
        _ = query.AppendLine("    SELECT *, COUNT(*) OVER() AS TotalCount");
        _ = query.AppendLine("    FROM PageIssueCounts");
        _ = query.AppendLine(")");
        _ = query.AppendLine("SELECT");
        _ = query.AppendLine("    ContentReferenceId,");
        _ = query.AppendLine("    ProviderName,");
        _ = query.AppendLine("    Language,");
        _ = query.AppendLine("    PageName,");
        _ = query.AppendLine("    TotalIssueCount,");
        _ = query.AppendLine("    AltTextIssueCount,");
        _ = query.AppendLine("    MetaTitleIssueCount,");
        _ = query.AppendLine("    MetaDescriptionIssueCount,");
        _ = query.AppendLine("    FaqIssueCount,");
        _ = query.AppendLine("    TotalCount");
        _ = query.AppendLine("FROM PagedPages");
        // The trailing keys cover the whole grouping key, so ties in count and name still sort the
        // same way from one page request to the next.
        _ = query.AppendLine("ORDER BY TotalIssueCount DESC, PageName ASC, ContentReferenceId ASC, ProviderName ASC");
        _ = query.AppendLine("OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY;");

        return this.ProjectManyAsync<ContentIssuePageListProjected>(query.ToString(), parameters, cancellationToken);
    }

    private static void AppendIssueTypeCount(
        StringBuilder sqlQuery,
        ContentIssueType issueType,
        string alias,
        bool appendComma)
    {
        // The CASE yields NULL for other issue types, and COUNT ignores NULLs, so only issues of
        // the given type are counted. For example, a group with two AltText issues and one Faq
        // issue gives AltTextIssueCount 2 and FaqIssueCount 1. The enum value is written into the
        // SQL as an integer.
        sqlQuery.AppendLine($"        COUNT(DISTINCT CASE WHEN ci.{ContentIssue.Columns.ContentIssueType} = {(int)issueType} THEN ci.{ContentIssue.Columns.Id} END) AS {alias}{(appendComma ? "," : string.Empty)}");
    }

    /// <summary>
    /// For each requested page, finds issue pages in other languages with the same content
    /// reference and provider, on a profile with the same site definition and category. Each
    /// related page must have at least one issue of the given types, and unresolved when
    /// excludeResolvedPage is set. SourceIssuePageId links every row back to its requested page, so
    /// a related page can appear once per matching source.
    /// </summary>
    public async Task<List<RelatedIssuePageProjected>> GetRelatedLanguageIssuePagesAsync(
        IEnumerable<Guid> issuePageIds,
        ContentIssueType[] contentIssueTypes,
        bool excludeResolvedPage,
        CancellationToken cancellationToken = default)
    {
        var ids = issuePageIds.Distinct().ToArray();
        // An empty id list or an empty type list returns an empty list without a query.
        if (ids.Length == 0 || contentIssueTypes.Length == 0)
        {
            return [];
        }

        var sqlQuery = new StringBuilder();

        _ = sqlQuery.AppendLine("SELECT ");
        _ = sqlQuery.AppendLine($"related.{IssuePage.Columns.Id}, ");
        _ = sqlQuery.AppendLine($"related.{IssuePage.Columns.ContentReferenceId}, ");
        _ = sqlQuery.AppendLine($"related.{IssuePage.Columns.SiteProfileId}, ");
        _ = sqlQuery.AppendLine($"related.{IssuePage.Columns.Language}, ");
        _ = sqlQuery.AppendLine($"related.{IssuePage.Columns.PageName}, ");
        _ = sqlQuery.AppendLine($"related.{IssuePage.Columns.ProviderName},");
        _ = sqlQuery.AppendLine($"original.Id AS SourceIssuePageId");
        _ = sqlQuery.AppendLine($"FROM {TableName} related");
        _ = sqlQuery.AppendLine("JOIN tblDorvatixAiToolsSiteProfile AS sp_related");
        _ = sqlQuery.AppendLine("ON related.SiteProfileId = sp_related.Id");
        _ = sqlQuery.AppendLine($"JOIN {TableName} AS original");
        _ = sqlQuery.AppendLine("ON related.ContentReferenceId = original.ContentReferenceId");
        // Uses the same null-safe provider comparison as GetBySiteProfileAsync.
        _ = sqlQuery.AppendLine("AND (related.ProviderName = original.ProviderName OR (related.ProviderName IS NULL AND original.ProviderName IS NULL))");
        _ = sqlQuery.AppendLine("JOIN tblDorvatixAiToolsSiteProfile AS sp_original");
        _ = sqlQuery.AppendLine("ON original.SiteProfileId = sp_original.Id");
        _ = sqlQuery.AppendLine("AND sp_related.SiteDefinitionId = sp_original.SiteDefinitionId");
        _ = sqlQuery.AppendLine("AND sp_related.Category = sp_original.Category");
        _ = sqlQuery.AppendLine("WHERE");
        _ = sqlQuery.AppendLine("related.Language <> original.Language");
        // The EXISTS checks issues of the related page, not of the original.
        _ = sqlQuery.AppendLine("AND EXISTS (");
        _ = sqlQuery.AppendLine("SELECT 1 FROM tblDorvatixAiToolsIssuePageContentIssue mapping");
        _ = sqlQuery.AppendLine("INNER JOIN tblDorvatixAiToolsContentIssue issue");
        _ = sqlQuery.AppendLine("ON issue.Id = mapping.ContentIssueId");
        _ = sqlQuery.AppendLine("WHERE mapping.IssuePageId = related.Id");

        var issueTypeParams = BuildSqlWhereIn(
            "issue.ContentIssueType",
            contentIssueTypes.Select(x => (int)x),
            out var issueTypeValues,
            "relatedContentIssueType");

        _ = sqlQuery.AppendLine($"AND {issueTypeParams}");

        if (excludeResolvedPage)
        {
            _ = sqlQuery.AppendLine("AND mapping.IsResolved = 0");
        }

        _ = sqlQuery.AppendLine(")");

        // Pages that are themselves in the input set are excluded, so a requested page is never
        // returned as a relation of another requested page.
        var relatedIdsParams = BuildSqlWhereNotIn("related.Id", ids, out var relatedValues);
        _ = sqlQuery.AppendLine("AND");
        _ = sqlQuery.AppendLine($"{relatedIdsParams}");

        // Restricts the original side of the join to the requested ids.
        var originalIdsParams = BuildSqlWhereIn("original.Id", ids, out var originalValues);
        _ = sqlQuery.AppendLine("AND");
        _ = sqlQuery.AppendLine(originalIdsParams.ToString());

        originalValues.Merge(issueTypeValues);

        return await ProjectManyAsync<RelatedIssuePageProjected>(
            sqlQuery.ToString(),
            originalValues,
            cancellationToken);
    }

    /// <summary>
    /// Counts the same filtered list that PaginateIssuePagesAsync pages through, with the search
    /// text applied and paging ignored.
    /// </summary>
    public async Task<int> CountAsync(
            string language,
            ListInput listInput,
            ContentIssueType[] contentIssueTypes,
            IEnumerable<ContentReference>? filteredPageReferences,
            bool excludeResolvedPage,
            params Guid[] siteDefinitionIds)
    {
        if (contentIssueTypes.Length == 0)
        {
            return 0;
        }

        var sqlQuery = BuildCte(siteDefinitionIds, language, listInput, contentIssueTypes, filteredPageReferences, getDetail: false, excludeResolvedPage, out var parameters);
        var sqlQueryCount = $"{sqlQuery} SELECT COUNT(Id) FROM {_cteName} ";
        return await base.CountAsync(sqlQueryCount, parameters);
    }

    /// <summary>
    /// Deletes issue pages under the given site definitions that have no page-issue mapping rows
    /// left. Pages whose site profile has the Stale category are kept. An empty id list deletes
    /// nothing and returns 0 without a query.
    /// </summary>
    public Task<int> DeleteUnusedAsync(
        IEnumerable<Guid> siteDefinitionIds,
        CancellationToken cancellationToken = default)
    {
        var siteDefinitionIdArray = siteDefinitionIds.Distinct().ToArray();
        if (siteDefinitionIdArray.Length == 0)
        {
            return Task.FromResult(0);
        }

        var siteIdsParams = BuildSqlWhereIn(
            "sp.SiteDefinitionId",
            siteDefinitionIdArray,
            out var siteIdParameters,
            "unusedIssuePageSiteDefinitionId");

        // The text is a delete condition. Its subqueries name the repository table in full, so
        // they correlate with each row that DeleteAsync considers.
        var sqlQuery = new StringBuilder("EXISTS (");
        _ = sqlQuery.AppendLine($"SELECT 1 FROM tblDorvatixAiToolsSiteProfile sp ");
        _ = sqlQuery.AppendLine($"WHERE sp.{SiteProfile.Columns.Id} = {TableName}.{IssuePage.Columns.SiteProfileId} ");
        _ = sqlQuery.AppendLine($"AND sp.Category <> @Category ");
        siteIdParameters["Category"] = (int)SiteProfileCategory.Stale;
        _ = sqlQuery.AppendLine($"AND {siteIdsParams}) ");
        _ = sqlQuery.AppendLine($"AND NOT EXISTS (");
        _ = sqlQuery.AppendLine($"SELECT 1 FROM tblDorvatixAiToolsIssuePageContentIssue i ");
        _ = sqlQuery.AppendLine($"WHERE i.{IssuePageContentIssue.Columns.IssuePageId} = {TableName}.{IssuePage.Columns.Id})");

        return this.DeleteAsync(sqlQuery.ToString(), siteIdParameters, cancellationToken);
    }

    /// <summary>
    /// Counts distinct issue pages that have at least one mapped issue of the given types. The site
    /// profile is reached through the issue's SiteProfileId, not through the page's. An empty type
    /// list returns 0 without a query.
    /// </summary>
    public Task<int> CountAsync(string language,
        ContentIssueType[] contentIssueTypes,
        bool excludeResolvedPage,
        params Guid[] siteDefinitionIds)
    {
        if (contentIssueTypes.Length == 0)
        {
            return Task.FromResult(0);
        }

        var sqlQuery = new StringBuilder("SELECT COUNT(DISTINCT pi.IssuePageId) ");
        _ = sqlQuery.AppendLine("FROM tblDorvatixAiToolsIssuePageContentIssue pi ");
        _ = sqlQuery.AppendLine("JOIN tblDorvatixAiToolsContentIssue ci ");
        _ = sqlQuery.AppendLine("ON pi.ContentIssueId = ci.Id ");
        _ = sqlQuery.AppendLine("JOIN tblDorvatixAiToolsSiteProfile sp ");
        _ = sqlQuery.AppendLine("ON ci.SiteProfileId = sp.Id ");

        var contentIssueTypeFilter = BuildSqlWhereIn(
            "ci.ContentIssueType",
            [.. contentIssueTypes.Select(x => (int)x)],
            out var parameters);

        _ = sqlQuery.AppendLine($"WHERE {contentIssueTypeFilter} ");

        if (excludeResolvedPage)
        {
            // With resolved pages excluded, a page counts only if it has an unresolved mapping to
            // a matching issue.
            _ = sqlQuery.AppendLine("AND pi.IsResolved = 0 ");
        }

        var siteDefinitionFilter = BuildSiteDefinitionFilter(siteDefinitionIds, out var siteDefinitionParameters)
            .Replace("ip.", "sp.", StringComparison.Ordinal);
        // With no site definition ids, the filter is empty and the count spans all sites.
        if (!string.IsNullOrEmpty(siteDefinitionFilter))
        {
            _ = sqlQuery.Append("AND ");
            _ = sqlQuery.AppendLine($"{siteDefinitionFilter}");
            parameters.Merge(siteDefinitionParameters);
        }

        // Only null skips the language filter. Here it applies to the profile's language.
        if (language != null)
        {
            _ = sqlQuery.AppendLine("AND sp.Language = @Language ");
            parameters.Add("Language", language);
        }

        return base.CountAsync(sqlQuery.ToString(), parameters);
    }

    /// <summary>
    /// Returns the text "WITH IssuePages AS ( ... )" with no final statement, so the caller must
    /// append its own SELECT from _cteName. The out dictionary holds every parameter the CTE needs.
    /// </summary>
    private StringBuilder BuildCte(Guid[] siteDefinitionIds,
        string? language,
        ListInput? listInput,
        ContentIssueType[] contentIssueTypes,
        IEnumerable<ContentReference>? filteredPageReferences,
        bool getDetail,
        bool excludeResolvedPage,
        out Dictionary<string, object?> parameters)
    {
        parameters = [];

        var sqlQuery = new StringBuilder("WITH IssuePages AS (");
        _ = sqlQuery.AppendLine($"SELECT ");
        _ = sqlQuery.AppendLine($"Id, ");
        _ = sqlQuery.AppendLine($"ContentReferenceId, ");
        _ = sqlQuery.AppendLine($"SiteProfileId, ");
        _ = sqlQuery.AppendLine($"PageName, ");
        _ = sqlQuery.AppendLine($"Language, ");
        _ = sqlQuery.Append($"ProviderName");

        // LAG, LEAD and ROW_NUMBER use the same OVER clause, so previous id, next id and row
        // number all follow one ordering.
        if (getDetail)
        {
            _ = sqlQuery.AppendLine(", ");
            _ = sqlQuery.Append("LAG(ip.Id) ");
            AppendOverBy(sqlQuery, listInput?.SortBy, listInput?.SortDesc ?? false);
            _ = sqlQuery.AppendLine("AS PreviousId, ");
            _ = sqlQuery.Append("LEAD(ip.Id) ");
            AppendOverBy(sqlQuery, listInput?.SortBy, listInput?.SortDesc ?? false);
            _ = sqlQuery.AppendLine("AS NextId, ");
            _ = sqlQuery.Append("CAST(ROW_NUMBER() ");
            AppendOverBy(sqlQuery, listInput?.SortBy, listInput?.SortDesc ?? false);
            _ = sqlQuery.Append("AS INT) ");
            _ = sqlQuery.AppendLine("AS RowNumber ");
        }
        else
        {
            // Without detail columns, the select list ends after ProviderName.
            _ = sqlQuery.AppendLine();
        }

        // The inner call assigns parameters through its out argument and replaces the dictionary
        // created above. Every later parameter is therefore merged or added only after this line.
        _ = sqlQuery.AppendLine($"FROM ({BuildIssuePageQueryBasedOnContentIssueTypes(contentIssueTypes, excludeResolvedPage, out parameters)}) as ip");

        List<string> queryConditions = [];

        // The filter uses ip.SiteDefinitionId, which exists because the inner query selects the
        // profile's SiteDefinitionId.
        var siteIdFilter = BuildSiteDefinitionFilter(siteDefinitionIds, out var siteIdParameters);
        if (!string.IsNullOrEmpty(siteIdFilter))
        {
            queryConditions.Add(siteIdFilter);
            parameters.Merge(siteIdParameters);
        }

        // Null, empty and whitespace-only languages all mean no language filter here.
        if (!string.IsNullOrWhiteSpace(language))
        {
            queryConditions.Add("ip.Language = @Language");
            parameters.Add("Language", language);
        }

        // filteredPageReferences is consulted only when search text is present.
        if (!string.IsNullOrWhiteSpace(listInput?.SearchText))
        {
            List<string> whereSearch = [
                "ip.PageName LIKE @PageName",
            ];

            parameters.Add("PageName", $"%{listInput.SearchText}%");
            parameters.Add("ProviderName", $"%{listInput.SearchText}%");

            if (filteredPageReferences != null)
            {
                // The references become a table-valued parameter, so an OR can also match pages by
                // reference even when the name does not match. For example, search "news" with
                // reference 42 and no provider matches pages whose name contains "news" or whose
                // reference is 42 with a NULL provider.
                var tvpData = ContentReferenceTable.CreateTvpDataTable(filteredPageReferences);

                whereSearch.Add($"""
                    EXISTS (
                    SELECT 1 FROM @contentReferenceTable filter 
                    WHERE 
                    filter.ID = ip.ContentReferenceId AND 
                    (filter.Provider = ip.ProviderName OR 
                    (filter.Provider IS NULL AND ip.ProviderName IS NULL)) 
                    )
                    """);

                parameters["contentReferenceTable"] = tvpData;
            }

            // The OR group is wrapped in parentheses so that it combines correctly with the AND
            // conditions around it.
            queryConditions.Add($"({string.Join(" OR ", whereSearch)})");
        }

        var where = queryConditions.Count > 0
            ? " WHERE " + string.Join(" AND ", queryConditions)
            : string.Empty;

        _ = sqlQuery.AppendLine(where);
        _ = sqlQuery.AppendLine(")");

        return sqlQuery;
    }

    /// <summary>
    /// Yields one row per issue page that has at least one mapping to an issue of the given types,
    /// limited to unresolved mappings when excludeResolvedPage is set. It also carries the
    /// profile's SiteDefinitionId so that outer filters can use it. Returns null, with an empty
    /// dictionary, when no types are given.
    /// </summary>
    private StringBuilder? BuildIssuePageQueryBasedOnContentIssueTypes(ContentIssueType[] contentIssueTypes, bool excludeResolvedPage, out Dictionary<string, object?> parameters)
    {
        parameters = [];

        if (contentIssueTypes.Length == 0)
        {
            return null;
        }

        var sqlQuery = new StringBuilder("SELECT ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.Id}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.Language}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.PageName}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.ContentReferenceId}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.SiteProfileId}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.ProviderName}, ");
        _ = sqlQuery.Append($"sp.{SiteProfile.Columns.SiteDefinitionId} ");
        _ = sqlQuery.AppendLine($"FROM {TableName} ip ");
        _ = sqlQuery.AppendLine("JOIN tblDorvatixAiToolsSiteProfile sp ");
        _ = sqlQuery.AppendLine($"ON ip.SiteProfileId = sp.Id ");
        _ = sqlQuery.AppendLine("JOIN tblDorvatixAiToolsIssuePageContentIssue pi ");
        _ = sqlQuery.AppendLine($"ON pi.IssuePageId = ip.Id ");
        _ = sqlQuery.AppendLine("JOIN tblDorvatixAiToolsContentIssue ci ");
        _ = sqlQuery.AppendLine($"ON ci.Id = pi.ContentIssueId ");

        var contentIssueFilter = BuildSqlWhereIn(
                "ci.ContentIssueType",
                [.. contentIssueTypes.Select(x => (int)x)],
                out parameters);

        _ = sqlQuery.AppendLine($"WHERE {contentIssueFilter}");

        if (excludeResolvedPage)
        {
            _ = sqlQuery.AppendLine("AND pi.IsResolved = 0");
        }

        // Grouping by every selected column collapses the several joined issue rows of a page into
        // one row.
        _ = sqlQuery.AppendLine("GROUP BY ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.Id}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.Language}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.PageName}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.ContentReferenceId}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.SiteProfileId}, ");
        _ = sqlQuery.Append($"ip.{IssuePage.Columns.ProviderName}, ");
        _ = sqlQuery.Append($"sp.{SiteProfile.Columns.SiteDefinitionId} ");

        return sqlQuery;
    }

    private static void AppendOverBy(StringBuilder sqlQuery, string? sortBy, bool sortDesc)
    {
        // The "ip" alias is needed because the window functions run inside the CTE over the inner
        // query.
        var orderBy = BuildOrderBy("ip", sortBy, sortDesc);
        _ = sqlQuery.Append($"OVER ({orderBy}) ");
    }

    /// <summary>
    /// Only PageName (case-insensitive) is accepted as a sort column, and only then is sortBy
    /// written into the SQL text. Any other value falls back to SiteProfileId, ProviderName and
    /// ContentReferenceId ascending, and sortDesc is ignored. For example, "pagename", descending,
    /// with alias "ip" gives "ORDER BY ip.pagename DESC".
    /// </summary>
    private static string BuildOrderBy(string? alias, string? sortBy, bool sortDesc)
    {
        var orderBy = new StringBuilder("ORDER BY ");

        if (string.IsNullOrWhiteSpace(sortBy) || !string.Equals(sortBy, IssuePage.Columns.PageName, StringComparison.OrdinalIgnoreCase))
        {
            _ = orderBy.Append($"{(string.IsNullOrWhiteSpace(alias) ? string.Empty : alias + ".")}{IssuePage.Columns.SiteProfileId}, ");
            _ = orderBy.Append($"{(string.IsNullOrWhiteSpace(alias) ? string.Empty : alias + ".")}{IssuePage.Columns.ProviderName}, ");
            _ = orderBy.Append($"{(string.IsNullOrWhiteSpace(alias) ? string.Empty : alias + ".")}{IssuePage.Columns.ContentReferenceId}");
        }
        else
        {
            _ = orderBy.Append($"{(string.IsNullOrWhiteSpace(alias) ? string.Empty : alias + ".")}{sortBy} {(sortDesc ? "DESC" : "ASC")}");
        }

        return orderBy.ToString();
    }

    /// <summary>
    /// One id gives an equality test against a parameter named after the column, and more ids give
    /// an IN list. Zero ids give an empty string and an empty dictionary, which callers treat as no
    /// site restriction. The condition always uses the "ip" alias.
    /// </summary>
    private static string BuildSiteDefinitionFilter(Guid[] siteDefinitionIds, out Dictionary<string, object?> parameters)
    {
        switch (siteDefinitionIds.Length)
        {
            case 1:
                parameters = new Dictionary<string, object?>
                {
                    { SiteProfile.Columns.SiteDefinitionId, siteDefinitionIds[0] }
                };
                return $"ip.{SiteProfile.Columns.SiteDefinitionId} = @{SiteProfile.Columns.SiteDefinitionId}";
            case > 1:
                return BuildSqlWhereIn($"ip.{SiteProfile.Columns.SiteDefinitionId}", siteDefinitionIds, out parameters, "siteDefinitionId").ToString();
        }

        parameters = [];
        return string.Empty;
    }


}
