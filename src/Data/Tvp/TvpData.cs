/*
 * Pairs a filled DataTable with the database table type name it is sent as.
 */
using System.Data;

namespace Dorvatix.CMS.AiAssistant.Data.Tvp;

internal class TvpData
{
    public TvpData(DataTable dataTable, string typeName)
    {
        DataTable = dataTable;
        TypeName = typeName;
    }

    public DataTable DataTable { get; }

    public string TypeName { get; }
}
