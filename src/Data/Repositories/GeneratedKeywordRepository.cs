/*
 * Reads and deletes AI-generated keywords, filtered either by audit page id or by CMS page id,
 * language and provider name through a join to tblDorvatixAiAuditPage. Placement and role are
 * optional filters on every path, and each is passed as its enum's integer value. The audit-page
 * read and the delete share one builder for the WHERE fragment, so for the same arguments they
 * always select the same rows.
 */
using System.Data.Common;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class GeneratedKeywordRepository(IDbExecutor dbExecutor) : Repository<GeneratedKeyword>(dbExecutor), IGeneratedKeywordRepository
{
    public override string TableName => "tblDorvatixAiGeneratedKeyword";

    public async Task<List<GeneratedKeyword>> GetManyAsync(Guid auditPageId, KeywordPlacement? keywordPlacement = null, KeywordRole? keywordRole = null, CancellationToken cancellationToken = default)
    {
        var (sqlWhere, parameters) = BuildSqlWhere(auditPageId, keywordPlacement, keywordRole);

        return await GetManyAsync(sqlWhere, parameters, cancellationToken);
    }

    public async Task<int> DeleteManyAsync(Guid auditPageId,    KeywordPlacement? keywordPlacement = null, KeywordRole? keywordRole = null, CancellationToken cancellationToken = default)
    {
        var (sqlWhere, parameters) = BuildSqlWhere(auditPageId, keywordPlacement, keywordRole);

        return await DeleteAsync(sqlWhere, parameters, cancellationToken);
    }

    /// <summary>
    /// Starts with the audit page test and appends one AND clause for each filter supplied. Each
    /// clause has a leading space so it joins the text before it. With both filters null, every row
    /// of the audit page matches.
    /// </summary>
    private (string sqlWhere, Dictionary<string, object?> parameters) BuildSqlWhere(Guid auditPageId, KeywordPlacement? keywordPlacement = null, KeywordRole? keywordRole = null)
    {
        StringBuilder sqlWhere = new("AuditPageId = @AuditPageId");
        Dictionary<string, object?> parameters = new() { { "AuditPageId", auditPageId } };

        if (keywordPlacement.HasValue)
        {
            sqlWhere.AppendLine(" AND KeywordPlacement = @KeywordPlacement");
            // The enum is passed as its integer value, so the column is compared against a number.
            parameters["KeywordPlacement"] = (int)keywordPlacement;
        }

        if (keywordRole.HasValue)
        {
            sqlWhere.AppendLine(" AND KeywordRole = @KeywordRole");
            parameters["KeywordRole"] = (int)keywordRole;
        }

        return (sqlWhere.ToString(), parameters);
    }

    public async Task<List<GeneratedKeyword>> GetManyAsync(int pageId, string language, string? providerName, KeywordPlacement? keywordPlacement = null, KeywordRole? keywordRole = null, CancellationToken cancellationToken = default)
    {
        // The columns are listed explicitly, so only keyword columns come back and none from the
        // joined audit page table.
        StringBuilder sb = new("SELECT k.Id, ");
        sb.AppendLine("k.AuditPageId, ");
        sb.AppendLine("k.Keyword, ");
        sb.AppendLine("k.SortOrder, ");
        sb.AppendLine("k.ActualCount, ");
        sb.AppendLine("k.TargetCount, ");
        sb.AppendLine("k.KeywordPlacement, ");
        sb.AppendLine("k.KeywordRole ");
        sb.AppendLine($"FROM {TableName} k ");
        sb.AppendLine("JOIN tblDorvatixAiAuditPage sp ");
        sb.AppendLine("ON k.AuditPageId = sp.Id ");
        sb.AppendLine("WHERE sp.PageId = @PageId ");
        sb.AppendLine("AND sp.Language = @Language ");
        // In SQL, NULL = NULL is not true, so a null provider name needs the IS NULL branch. A
        // null name then matches only audit pages with no provider, and a given name matches only
        // pages with exactly that name.
        sb.AppendLine("AND ((@ProviderName IS NULL AND sp.ProviderName IS NULL) OR sp.ProviderName = @ProviderName) ");

        Dictionary<string, object?> parameters = new()
        {
            { "PageId", pageId },
            { "Language", language },
            { "ProviderName", providerName }
        };

        if (keywordPlacement.HasValue)
        {
            sb.AppendLine("AND k.KeywordPlacement = @KeywordPlacement ");
            parameters["KeywordPlacement"] = (int)keywordPlacement;
        }

        if (keywordRole.HasValue)
        {
            sb.AppendLine("AND k.KeywordRole = @KeywordRole ");
            parameters["KeywordRole"] = (int)keywordRole;
        }

        return await ProjectManyAsync<GeneratedKeyword>(sb.ToString(), parameters, cancellationToken);
    }
}
