/*
 * Reads the stored page rows of a site mapping, finds a page by URL, and brings the stored page
 * list into line with a set of URLs through a stored procedure. SyncAsync turns the URL set into a
 * DataTable with a SHA-256 hash per URL and sends it in one table-valued parameter call.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories
{
    internal class GscPageRepository : Repository<GscPage>, IGscPageRepository
    {
        public GscPageRepository(IDbExecutor dbExecutor) : base(dbExecutor)
        {
        }

        public override string TableName => "tblDorvatixAiToolsGscPage";

        public async Task<List<GscPage>> GetManyAsync(
            Guid siteMappingId,
            CancellationToken cancellationToken = default)
        {
            var sb = new StringBuilder();
            sb.AppendLine("WHERE SiteMappingId = @SiteMappingId ");

            var parameters = new Dictionary<string, object>()
            {
                ["SiteMappingId"] = siteMappingId
            };

            // Only a WHERE clause is passed to the base overload here, unlike GetAsync below,
            // which passes a complete SELECT.
            return await GetManyAsync(sb.ToString(), parameters, cancellationToken);
        }

        public async Task<GscPage?> GetAsync(
            string url,
            CancellationToken cancellationToken = default)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"SELECT * FROM {TableName}");
            sb.AppendLine("WHERE Url = @url ");

            var parameters = new Dictionary<string, object>
            {
                ["url"] = url
            };

            return await GetAsync(sb.ToString(), parameters, cancellationToken);
        }

        public async Task SyncAsync(Guid siteMappingId, HashSet<string> urls)
        {
            var urlTable = BuildPageTable(siteMappingId, urls);

            // The whole URL set goes to dbo.spDorvatixAiToolsSyncGscPages in a single call as @Urls
            // of type dbo.SiteUrlListType.
            await ExecuteTvpAsync(
                procedureName: "dbo.spDorvatixAiToolsSyncGscPages",
                parameterName: "@Urls",
                typeName: "dbo.SiteUrlListType",
                table: urlTable);
        }
        
        private static DataTable BuildPageTable(Guid siteMappingId, HashSet<string> urls)
        {
            var table = new DataTable();
            // SqlClient matches DataTable columns to the table type's columns by position, so this
            // column order must match dbo.SiteUrlListType.
            table.Columns.Add("SiteMappingId", typeof(Guid));
            table.Columns.Add("Url", typeof(string));
            table.Columns.Add("UrlHash", typeof(byte[]));

            foreach (var url in urls)
            {
                // Each row repeats the site mapping id and adds HashHelper's SHA-256 of the URL.
                // Because the input is a HashSet, each URL appears once under the set's comparer.
                table.Rows.Add(siteMappingId, url, HashHelper.ComputeSha256(url));
            }
            
            return table;
        }
    }
}
