/*
 * Collects named CTEs in insertion order and renders them as one WITH clause, followed by a final
 * select or a COUNT over one CTE.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Data;

internal class CteQueryBuilder
{
    private readonly List<Cte> _ctes = new List<Cte>();

    public CteQueryBuilder Add(string name, string sql)
    {
        _ctes.Add(new Cte(name, sql));
        return this;
    }

    public string BuildWithClause()
    {
        // With no CTEs the clause is empty, so Build returns only a newline and the final select.
        if (_ctes.Count == 0)
            return string.Empty;

        var sb = new StringBuilder();
        // The leading semicolon ends any previous T-SQL statement, since WITH must start a
        // statement.
        sb.Append(";WITH ");

        for (int i = 0; i < _ctes.Count; i++)
        {
            var cte = _ctes[i];
            sb.Append(cte.Name)
                .Append(" AS (")
                .AppendLine()
                .Append(cte.Sql)
                .Append(")");

            // Commas go only between entries; two CTEs give ";WITH a AS (…),\nb AS (…)".
            if (i < _ctes.Count - 1)
                sb.AppendLine(",");
        }

        return sb.ToString();
    }

    public string Build(string finalSelectSql)
    {
        return BuildWithClause() + Environment.NewLine + finalSelectSql;
    }

    public string BuildCount(string countSourceCte)
    {
        return BuildWithClause() + "\nSELECT COUNT(1)\nFROM " + countSourceCte;
    }
}
