/*
 * Reads and deletes target keywords, each tied to an audit page by AuditPageId. Lookups go either
 * straight by audit page id or, for the page-level overload of GetAsync, through a join to the
 * audit page table on CMS page id, language and provider name. Lists of ids are de-duplicated and
 * turned into IN clauses by BuildSqlWhereIn. A projected type carries only the columns that the
 * list projection selects.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class TargetKeywordRepository : Repository<TargetKeyword>, ITargetKeywordRepository
{
    #region Constructor
    public TargetKeywordRepository(IDbExecutor dbExecutor)
        : base(dbExecutor)
    {
    }
    #endregion

    #region Properties
    public override string TableName => "tblDorvatixAiTargetKeyword";
    #endregion

    #region Methods
    public async Task<TargetKeyword?> GetAsync(string keyword, Guid auditPageId, CancellationToken cancellationToken = default)
    {
        // TOP 1 yields a single row even if the same keyword is stored twice for one audit page,
        // and with no ORDER BY the row returned is not fixed.
        StringBuilder sql = new($"SELECT TOP 1 * FROM {this.TableName} ");
        sql.AppendLine("WHERE AuditPageId = @AuditPageId ");
        sql.AppendLine("AND Keyword = @Keyword ");

        Dictionary<string, object> parameters = new()
        {
            { "AuditPageId", auditPageId },
            { "Keyword", keyword }
        };

        return await ProjectOneAsync<TargetKeyword>(sql.ToString(), parameters, cancellationToken);
    }

    public async Task<List<TargetKeyword>> GetManyAsync(Guid auditPageId, CancellationToken cancellationToken = default)
    {
        Dictionary<string, object> parameters = new()
        {
            { "AuditPageId", auditPageId }
        };

        return await GetManyAsync(@"WHERE AuditPageId = @AuditPageId", parameters, cancellationToken);
    }

    public async Task<List<TargetKeyword>> GetManyAsync(IEnumerable<Guid> auditPageIds, CancellationToken cancellationToken = default)
    {
        // Distinct keeps the IN list free of repeated parameters. An empty input returns an empty
        // list without touching the database, so an empty IN clause is never built.
        List<Guid> ids = auditPageIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return [];
        }

        StringBuilder whereInSql = BuildSqlWhereIn<Guid>("AuditPageId", ids, out Dictionary<string, object> parameters, parameterNamePrefix: "auditPageId");
        // BuildSqlWhereIn returns only the predicate, so the WHERE keyword is prefixed before the
        // fragment goes to the base GetManyAsync. parameterNamePrefix sets the base of the generated
        // parameter names.
        whereInSql.Insert(0, "WHERE ");

        return await GetManyAsync(whereInSql.ToString(), parameters, cancellationToken);
    }

    public async Task<List<TargetKeywordAuditPageProjected>> GetManyProjectedAsync(IEnumerable<Guid> auditPageIds, CancellationToken cancellationToken = default)
    {
        List<Guid> ids = auditPageIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return [];
        }

        StringBuilder whereInSql = BuildSqlWhereIn<Guid>("AuditPageId", ids, out Dictionary<string, object> parameters, parameterNamePrefix: "auditPageId");

        // Only the columns of TargetKeywordAuditPageProjected and its base type are read, so full
        // keyword entities are not loaded.
        StringBuilder sql = new("SELECT ");
        sql.AppendLine("Id, ");
        sql.AppendLine("AuditPageId, ");
        sql.AppendLine("Keyword, ");
        sql.AppendLine("SortOrder, ");
        sql.AppendLine("Priority ");
        sql.AppendLine($"FROM {this.TableName} ");
        sql.AppendLine($"WHERE {whereInSql.ToString()}");

        return await ProjectManyAsync<TargetKeywordAuditPageProjected>(sql.ToString(), parameters, cancellationToken);
    }

    public async Task<int> DeleteManyAsync(Guid auditPageId, CancellationToken cancellationToken = default)
    {
        StringBuilder sql = new();
        sql.AppendLine($"DELETE FROM {TableName}");
        sql.AppendLine(@$"WHERE AuditPageId = @auditPageId");

        Dictionary<string, object> values =
            new()
            {
                ["auditPageId"] = auditPageId
            };

        IDbDataParameter[] parameters = BuildDbParameters(values);
        // The number of deleted rows, which is zero when the audit page has no keywords.
        return await ExecuteNonQueryAsync(sql.ToString(), parameters, cancellationToken);
    }
    #endregion

    #region Methods
    public async Task<TargetKeyword?> GetAsync(string keyword, int pageId, string language, string? providerName, CancellationToken cancellationToken = default)
    {
        StringBuilder sql = new("SELECT k.Id, ");
        sql.AppendLine("k.AuditPageId, ");
        sql.AppendLine("k.Keyword, ");
        sql.AppendLine("k.SortOrder, ");
        sql.AppendLine("k.Priority ");
        sql.AppendLine($"FROM {TableName} k ");
        // The keyword row is reached through its audit page, which is matched on CMS page id and
        // language.
        sql.AppendLine("JOIN tblDorvatixAiAuditPage sp ");
        sql.AppendLine("ON k.AuditPageId = sp.Id ");
        sql.AppendLine($"WHERE sp.PageId = @PageId ");
        sql.AppendLine("AND sp.Language = @Language ");
        sql.AppendLine("AND k.Keyword = @Keyword ");
        // SQL equality never matches NULL, so a null provider name gets its own branch. A null
        // name matches only pages with no provider, and a non-null name matches only that exact
        // provider.
        sql.AppendLine(@$"AND ((@ProviderName IS NULL AND sp.ProviderName IS NULL) OR sp.ProviderName = @ProviderName) ");


        Dictionary<string, object> parameters = new()
        {
            { "PageId", pageId },
            { "Language", language },
            { "ProviderName", providerName },
            { "Keyword", keyword }
        };

        return await ProjectOneAsync<TargetKeyword>(sql.ToString(), parameters, cancellationToken);
    }
    #endregion
}

/// <summary>
/// Row shape for GetManyProjectedAsync, adding the audit page link and sort order to the inherited
/// keyword fields.
/// </summary>
internal class TargetKeywordAuditPageProjected : TargetKeywordProjected
{
    public Guid AuditPageId { get; set; }
    public int SortOrder { get; set; }
}
