/*
 * Matches a requested sort name against the allowed columns, ignoring case, and returns the
 * allowed spelling. For example, "clicks" gives "Clicks". Blank or unknown names give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal static class SqlSortColumn
{
    public static string? Resolve(
        string? sortBy,
        IEnumerable<string> allowedColumns)
    {
        if(string.IsNullOrWhiteSpace(sortBy))
        {
            return null;
        }

        return allowedColumns
            .FirstOrDefault(c =>
                string.Equals(
                    c,
                    sortBy,
                    StringComparison.OrdinalIgnoreCase));
    }
}
