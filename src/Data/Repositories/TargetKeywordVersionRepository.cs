/*
 * Reads and writes per-version scores of target keywords, where each version row links a keyword
 * id to a content version id and a score. Reads start from the keyword table and join version
 * rows, so keywords without a score for a version can still be listed.
 * TryCloneKeywordVersionsFromLastVersionAsync seeds a new version by copying the rows of the
 * page's highest existing version. ResetScoresAsync clears scores across every version of a keyword.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class TargetKeywordVersionRepository : Repository<TargetKeywordVersion>, ITargetKeywordVersionRepository
{
    #region Constructor
    public TargetKeywordVersionRepository(IDbExecutor dbExecutor)
        : base(dbExecutor)
    {
    }
    #endregion

    #region Properties
    public override string TableName => "tblDorvatixAiTargetKeywordVersion";
    #endregion

    #region Methods
    public async Task<List<TargetKeywordVersionProjected>> GetManyAsync(int pageId, int versionId, string language, string? providerName, CancellationToken cancellationToken = default)
    {
        StringBuilder sql = new("SELECT ");
        sql.AppendLine("k.Id as Id, ");
        sql.AppendLine("k.SortOrder, ");
        sql.AppendLine("k.Keyword, ");
        sql.AppendLine("k.Priority, ");
        sql.AppendLine("kv.Id as TargetKeywordVersionId, ");
        sql.AppendLine("kv.Score ");

        sql.AppendLine($"FROM tblDorvatixAiTargetKeyword k ");
        sql.AppendLine("JOIN tblDorvatixAiAuditPage sp ");
        sql.AppendLine("ON k.AuditPageId = sp.Id ");
        // VersionId sits in the LEFT JOIN condition rather than the WHERE clause, so every keyword
        // of the page is returned, and those with no row for that version get null
        // TargetKeywordVersionId and Score. For example, a page with three keywords, two of them
        // scored in version 7, gives three rows for versionId 7, one of them with a null score.
        sql.AppendLine($"LEFT JOIN {TableName} kv ");
        sql.AppendLine("ON kv.TargetKeywordId = k.Id ");
        sql.AppendLine("AND kv.VersionId = @VersionId ");
        sql.AppendLine($"WHERE sp.PageId = @PageId ");
        sql.AppendLine("AND sp.Language = @Language ");
        // A null provider name matches only pages with no provider, and a non-null one matches
        // only that exact provider.
        sql.AppendLine(@$"AND ((@ProviderName IS NULL AND sp.ProviderName IS NULL) OR sp.ProviderName = @ProviderName) ");

        Dictionary<string, object> parameters = new()
        {
            { "PageId", pageId },
            { "Language", language },
            { "ProviderName", providerName },
            { "VersionId", versionId }
        };

        return await ProjectManyAsync<TargetKeywordVersionProjected>(sql.ToString(), parameters, cancellationToken);
    }

    public async Task<TargetKeywordVersion?> GetAsync(Guid keywordId, int versionId, CancellationToken cancellationToken = default)
    {
        StringBuilder sql = new($"SELECT * FROM {this.TableName} ");
        sql.AppendLine("WHERE TargetKeywordId = @TargetKeywordId ");
        // Keyword id plus version id select the score row, and the result is null when that
        // version has no row.
        sql.AppendLine("AND VersionId = @VersionId ");

        Dictionary<string, object> parameters = new()
        {
            ["TargetKeywordId"] = keywordId,
            ["VersionId"] = versionId
        };

        return await ProjectOneAsync<TargetKeywordVersion>(sql.ToString(), parameters, cancellationToken);
    }

    public async Task<TargetKeywordVersionProjected?> GetProjectedAsync(Guid keywordId, int versionId, CancellationToken cancellationToken = default)
    {
        StringBuilder sql = new("SELECT k.Id as Id, ");
        sql.AppendLine("kv.Id as TargetKeywordVersionId, ");
        sql.AppendLine("k.SortOrder, ");
        sql.AppendLine("k.Keyword, ");
        sql.AppendLine("kv.Score ");
        sql.AppendLine("FROM tblDorvatixAiTargetKeyword k ");
        sql.AppendLine($"LEFT JOIN {TableName} kv ");
        sql.AppendLine("ON kv.TargetKeywordId = k.Id ");
        // Because the VersionId test is in WHERE, a result comes back only when a version row
        // exists for the keyword.
        sql.AppendLine("WHERE k.Id = @Id ");
        sql.AppendLine("AND kv.VersionId = @VersionId ");

        Dictionary<string, object> parameters = new()
        {
            ["Id"] = keywordId,
            ["VersionId"] = versionId
        };

        return await ProjectOneAsync<TargetKeywordVersionProjected>(sql.ToString(), parameters, cancellationToken);
    }

    public async Task<int> DeleteAsync(Guid keywordId, CancellationToken cancellationToken = default)
    {
        StringBuilder sql = new();
        // Only the bare predicate is built, without a WHERE keyword. The base DeleteAsync removes
        // every version row of the keyword and returns their count.
        sql.AppendLine("TargetKeywordId = @TargetKeywordId ");

        Dictionary<string, object> values =
            new()
            {
                ["TargetKeywordId"] = keywordId
            };

        return await DeleteAsync(sql.ToString(), values, cancellationToken);
    }

    public async Task<bool> TryCloneKeywordVersionsFromLastVersionAsync(int pageId, int versionId, string language, string? providerName, CancellationToken cancellationToken = default)
    {
        StringBuilder sql = new();

        string pageScope = "JOIN tblDorvatixAiTargetKeyword k ON kv.TargetKeywordId = k.Id JOIN tblDorvatixAiAuditPage sp ON k.AuditPageId = sp.Id WHERE sp.PageId = @PageId AND sp.Language = @Language AND ((@ProviderName IS NULL AND sp.ProviderName IS NULL) OR sp.ProviderName = @ProviderName) ";

        // Find the current maximum versionID
        sql.AppendLine($"DECLARE @CurrentMaxVersion INT = (SELECT ISNULL(MAX(kv.VersionId), 0) FROM [dbo].[tblDorvatixAiTargetKeywordVersion] kv {pageScope});");

        // ISNULL turns an empty table into 0, and 0 skips the copy. Copying happens only when some
        // version exists and the target version has no rows yet, so a repeated call for the same
        // versionId inserts nothing. The highest VersionId is taken for this page, language and provider.
        sql.AppendLine("IF @CurrentMaxVersion IS NOT NULL AND @CurrentMaxVersion > 0 ");
        sql.AppendLine("AND NOT EXISTS ( ");
        sql.AppendLine("SELECT 1");
        sql.AppendLine($"FROM [dbo].{TableName} kv {pageScope}");
        sql.AppendLine("AND kv.VersionId = @TargetVersionId ");
        sql.AppendLine(") ");

        sql.AppendLine("BEGIN ");

        sql.AppendLine($"INSERT INTO [dbo].{TableName} (Id, TargetKeywordId, VersionId, Score) ");
        // Each copied row gets a fresh NEWID() and the target version id, keeping its
        // TargetKeywordId and Score. For example, if the highest version is 12 and holds four rows
        // and versionId is 13, four rows are added and true is returned; a second call returns
        // false.
        sql.AppendLine("SELECT NEWID(), kv.TargetKeywordId, @TargetVersionId, kv.Score ");
        sql.AppendLine($"FROM [dbo].{TableName} kv {pageScope}");
        sql.AppendLine($"AND kv.VersionId = @CurrentMaxVersion ");

        sql.AppendLine("END ");

        // @CurrentMaxVersion is not passed in, because it is declared inside the
        // batch.
        IDbDataParameter[] parameters = BuildDbParameters(new()
        {
            { "TargetVersionId", versionId },
            { "PageId", pageId },
            { "Language", language },
            { "ProviderName", providerName }
        });

        int result = await ExecuteNonQueryAsync(sql.ToString(), parameters, cancellationToken);

        return result > 0;
    }

    /// <summary>
    /// Scores are cleared but the version rows are kept, so later reads show the keyword with a
    /// null score for every version. The Task is returned without awaiting.
    /// </summary>
    public Task ResetScoresAsync(Guid targetKeywordId, CancellationToken cancellationToken = default)
    {
        StringBuilder sql = new();
        sql.AppendLine("UPDATE [dbo].[tblDorvatixAiTargetKeywordVersion] ");
        sql.AppendLine("SET [Score] = NULL ");
        sql.AppendLine("WHERE [TargetKeywordId] = @targetKeywordId");

        IDbDataParameter[] parameters = BuildDbParameters(new()
        {
            ["targetKeywordId"] = targetKeywordId
        });

        return ExecuteNonQueryAsync(sql.ToString(), parameters, cancellationToken: cancellationToken);
    }
    #endregion
}
