/*
 * Reads the search keywords of one site mapping and syncs a keyword set into the database by
 * passing it as a table-valued parameter to a stored procedure. Each keyword row carries the site
 * mapping id and the keyword's SHA-256 hash alongside its text.
 */
using System.Data.Common;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Helpers;
using System.Data;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class GscKeywordRepository(IDbExecutor dbExecutor) : Repository<GscKeyword>(dbExecutor), IGscKeywordRepository
{
    public override string TableName => "tblDorvatixAiToolsGscKeyword";

    public async Task<List<GscKeyword>> GetManyAsync(Guid siteMappingId, CancellationToken cancellationToken = default)
    {
        StringBuilder sb = new();
        sb.AppendLine($"WHERE SiteMappingId = @SiteMappingId ");

        Dictionary<string, object?> parameters = new()
            {
                { "SiteMappingId", siteMappingId }
            };

        return await GetManyAsync(sb.ToString(), parameters, cancellationToken);
    }

    public async Task SyncAsync(Guid siteMappingId, HashSet<string> keywords)
    {
        DataTable tvpPages = BuildPageTable(siteMappingId, keywords);
        await ExecuteTvpAsync("dbo.spDorvatixAiToolsSyncKeywords", "@Keywords", "dbo.SiteKeywordListType", tvpPages);
    }

    private static DataTable BuildPageTable(Guid siteMappingId, HashSet<string> keywords)
    {
        // Column order and types must match dbo.SiteKeywordListType, since the rows of a
        // table-valued parameter are mapped by position.
        DataTable table = new();
        table.Columns.Add("SiteMappingId", typeof(Guid));
        table.Columns.Add("Keyword", typeof(string));
        table.Columns.Add("KeywordHash", typeof(byte[]));

        // Because the input is a HashSet, each keyword gives exactly one row, and an empty set
        // sends an empty table.
        foreach (string keyword in keywords)
        {
            table.Rows.Add(
                siteMappingId,
                keyword,
                HashHelper.ComputeSha256(keyword)
            );
        }
        return table;
    }
}
