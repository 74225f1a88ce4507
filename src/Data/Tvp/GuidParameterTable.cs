/*
 * Packs a sequence of GUIDs into a single-column table-valued parameter typed as
 * GuidParameterTable. Duplicates are kept, and an empty sequence gives an empty table.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Dorvatix.CMS.AiAssistant.Data.Tvp;

internal static class GuidParameterTable
{
    public const string TypeName = "GuidParameterTable";
    public const string Id = "ID";

    public static TvpData CreateTvpDataTable(IEnumerable<Guid> ids)
    {
        var dataTable = new DataTable();
        dataTable.Columns.Add(Id, typeof(Guid));

        foreach (var id in ids)
        {
            dataTable.Rows.Add(id);
        }

        return new TvpData(dataTable, TypeName);
    }
}
