/*
 * Builds a table-valued parameter from content references under the SQL type name
 * ContentReferenceTable, one row per reference holding ID, WorkID and provider name.
 */
using System.Collections.Generic;
using System.Data;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Data.Tvp;

internal static class ContentReferenceTable
{
    public const string TypeName = "ContentReferenceTable";
    public const string ID = "ID";
    public const string WorkID = "WorkID";
    public const string Provider = "Provider";

    public static TvpData CreateTvpDataTable(IEnumerable<ContentReference> contentReferences)
    {
        var dataTable = new DataTable();
        // Column names, types and order must match the database table type, because rows are added
        // by position below.
        dataTable.Columns.Add(ID, typeof(int));
        dataTable.Columns.Add(WorkID, typeof(int));
        dataTable.Columns.Add(Provider, typeof(string));

        foreach (var contentReference in contentReferences)
        {
            dataTable.Rows.Add(contentReference.ID, contentReference.WorkID, contentReference.ProviderName);
        }

        return new TvpData(dataTable, TypeName);
    }
}
