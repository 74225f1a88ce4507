/*
 * Reads audit page rows keyed by page id, language and provider name, either singly or as a
 * paginated list of pages that have target keywords. The list path builds the SELECT and its
 * parameter dictionary in BuildTargetKeywordAuditPageQuery and a restricted ORDER BY in
 * BuildOrderBy. It then hands both to the base ProjectedPaginateAsync with the page and page size
 * from ListInput. User text reaches SQL only as parameters, and sort names only from a fixed set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Tvp;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Microsoft.Data.SqlClient;
using TargetKeywordPriority = Dorvatix.CMS.AiAssistant.Data.Types.KeywordPriority;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class AuditPageRepository : Repository<AuditPage>, IAuditPageRepository
{
    public AuditPageRepository(IDbExecutor dbExecutor)
        : base(dbExecutor)
    {
    }

    public override string TableName => "tblDorvatixAiAuditPage";

    public async Task<AuditPage?> GetAsync(int pageId, string language, string? providerName, CancellationToken cancellationToken = default)
    {
        var query = new StringBuilder("SELECT TOP 1 * FROM " + TableName + " ");
        query.AppendLine("WHERE PageId = @PageId ");
        query.AppendLine("AND Language = @Language ");
        // A null provider has to be matched with IS NULL, because ProviderName = NULL is never
        // true in SQL. This lets rows without a provider be found when providerName is null.
        query.AppendLine("AND ((@ProviderName IS NULL AND ProviderName IS NULL) OR ProviderName = @ProviderName) ");

        var parameters = new Dictionary<string, object?> { ["PageId"] = pageId, ["Language"] = language, ["ProviderName"] = providerName };
        return await ProjectOneAsync<AuditPage>(query.ToString(), parameters, cancellationToken);
    }

    public Task<(List<AuditPageProjected> Entities, Models.Responses.PaginationData Pagination)> PaginateTargetKeywordAuditPagesAsync(
        string language,
        ListInput listInput,
        IEnumerable<ContentReference>? filteredPageReferences,
        CancellationToken cancellationToken = default)
    {
        var query = BuildTargetKeywordAuditPageQuery(
            language,
            listInput.SearchText,
            filteredPageReferences,
            out var parameters);

        // The query text carries no ORDER BY of its own; the ordering is passed separately along
        // with the page and page size.
        return ProjectedPaginateAsync<AuditPageProjected>(
            query.ToString(),
            BuildOrderBy(listInput.SortBy, listInput.SortDesc),
            null,
            parameters,
            listInput.Page,
            listInput.ItemsPerPage,
            cancellationToken);
    }

    private static StringBuilder BuildTargetKeywordAuditPageQuery(
        string language,
        string? searchText,
        IEnumerable<ContentReference>? filteredPageReferences,
        out Dictionary<string, object?> parameters)
    {
        parameters = new Dictionary<string, object?>
        {
            ["Language"] = language
        };

        var query = new StringBuilder("SELECT ");
        query.AppendLine("ap.Id, ");
        query.AppendLine("ap.PageId AS ContentId, ");
        query.AppendLine("ap.Language, ");
        query.AppendLine("ap.ProviderName, ");
        // Aliases use nameof so the column names match the AuditPageProjected properties the rows
        // are read into.
        query.AppendLine($"primaryTk.Id AS {nameof(AuditPageProjected.PrimaryTargetKeywordId)}, ");
        query.AppendLine($"primaryTk.Keyword AS {nameof(AuditPageProjected.PrimaryTargetKeywordText)}, ");
        query.AppendLine($"primaryTk.Priority AS {nameof(AuditPageProjected.PrimaryTargetKeywordPriority)} ");
        query.AppendLine("FROM tblDorvatixAiAuditPage ap ");
        // OUTER APPLY keeps pages that have no primary keyword, leaving their primary columns
        // null. When several primary keywords exist, the lowest SortOrder wins and Id breaks ties.
        query.AppendLine($"OUTER APPLY (\n" +
                         $"SELECT TOP 1\n" +
                         $"    tk.Id,\n" +
                         $"    tk.Keyword,\n" +
                         $"    tk.Priority\n" +
                         $"FROM tblDorvatixAiTargetKeyword tk\n" +
                         $"WHERE tk.AuditPageId = ap.Id\n" +
                         $"AND tk.Priority = {(int)TargetKeywordPriority.Primary}\n" +
                         $"ORDER BY tk.SortOrder, tk.Id\n" +
                         $") primaryTk ");
        query.AppendLine("WHERE ap.Language = @Language ");
        // Only pages with at least one target keyword of any priority are listed.
        query.AppendLine("AND EXISTS (\n" +
                         "SELECT 1 FROM tblDorvatixAiTargetKeyword tk\n" +
                         "WHERE tk.AuditPageId = ap.Id\n" +
                         ")");

        // Whitespace-only search text adds no filter. Otherwise a page matches if any of its
        // keywords contains the trimmed text, or if it is in filteredPageReferences.
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            // Wrapped in % for a contains match, so a search for " shoe " becomes %shoe%.
            parameters["searchText"] = $"%{searchText.Trim()}%";

            var searchGroups = new List<string>();

            // The reference filter applies only together with search text and is ORed with the
            // keyword match, so it widens the results rather than narrowing them. A null list
            // skips it.
            if (filteredPageReferences != null)
            {
                var pageReferenceTable = ContentReferenceTable.CreateTvpDataTable(filteredPageReferences);
                // Rows match on ID and provider only, with both providers null counting as equal;
                // WorkID is not compared.
                searchGroups.Add(
                    "EXISTS (\n" +
                    "SELECT 1 FROM @contentReferenceTable filter\n" +
                    "WHERE\n" +
                    "filter.ID = ap.PageId AND\n" +
                    "(filter.Provider = ap.ProviderName OR\n" +
                    "(filter.Provider IS NULL AND ap.ProviderName IS NULL))\n" +
                    ")");

                // The key matches @contentReferenceTable in the SQL, and the TvpData value carries
                // the table type name along with the rows.
                parameters["contentReferenceTable"] = pageReferenceTable;
            }

            searchGroups.Add(
                "EXISTS (\n" +
                "SELECT 1 FROM tblDorvatixAiTargetKeyword tkSearch\n" +
                "WHERE tkSearch.AuditPageId = ap.Id\n" +
                "AND tkSearch.Keyword LIKE @searchText\n" +
                ")");

            query.AppendLine("AND (");
            // The groups are joined with OR inside one parenthesised AND, so they cannot bind to
            // the earlier WHERE conditions.
            query.AppendLine(string.Join($"{Environment.NewLine}OR{Environment.NewLine}", searchGroups));
            query.AppendLine(")");
        }

        return query;
    }

    private static string BuildOrderBy(string? sortBy, bool sortDesc)
    {
        var direction = sortDesc ? "DESC" : "ASC";
        // Sort names are spliced into SQL text rather than bound as parameters, so they are
        // checked case-insensitively against this fixed set. Anything else falls back to the
        // default order.
        var allowedSortColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ContentId",
            "ProviderName",
            nameof(AuditPageProjected.PrimaryTargetKeywordText),
            "PrimaryTargetKeyword"
        };

        if (!string.IsNullOrWhiteSpace(sortBy) && allowedSortColumns.Contains(sortBy))
        {
            // PrimaryTargetKeyword stands for the PrimaryTargetKeywordText column. For example,
            // sortBy primarytargetkeyword with sortDesc gives ORDER BY PrimaryTargetKeywordText
            // DESC, ContentId, ProviderName.
            var sortColumn = string.Equals(
                                 sortBy,
                                 "PrimaryTargetKeyword",
                                 StringComparison.OrdinalIgnoreCase)
                ? nameof(AuditPageProjected.PrimaryTargetKeywordText)
                : sortBy;

            // ContentId and ProviderName follow as tie-breakers, so rows with equal sort values
            // keep a stable order from page to page.
            return $"ORDER BY {sortColumn} {direction}, ContentId, ProviderName";
        }

        return "ORDER BY ContentId, ProviderName";
    }

}
