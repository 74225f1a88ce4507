/*
 * Immutable name and SQL body of one common table expression.
 */
namespace Dorvatix.CMS.AiAssistant.Data;

internal class Cte
{
    public Cte(string name, string sql)
    {
        Name = name;
        Sql = sql;
    }

    public string Name { get; }

    public string Sql { get; }
}
