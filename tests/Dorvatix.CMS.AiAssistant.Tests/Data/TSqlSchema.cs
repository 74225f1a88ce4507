/*
 * Builds an in-memory model of a database schema by parsing scripts with ScriptDom's TSql160Parser
 * and applying the recognised statements in order; other statements are ignored. Names keep only
 * their base identifier and compare case-insensitively, so [dbo].X and x are the same object. Each
 * drop asserts that its target exists, so an uninstall that removes something never created fails
 * the test. Snapshot flattens the state into sorted strings for equality checks.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Dorvatix.CMS.AiAssistant.Tests.Data;

/// <summary>
/// The schema objects a run of migration scripts leaves behind, read from the T-SQL parse trees:
/// tables with their columns (type and nullability), table types, procedures and indexes.
/// </summary>
internal sealed class TSqlSchema
{
    /// <summary>
    /// Keyed by table name, then by column name, with the column's SQL type and nullability.
    /// </summary>
    public Dictionary<string, Dictionary<string, (SqlDataTypeOption Type, bool Nullable)>> Tables { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Entries carry a kind prefix: "type X", "procedure X" or "index Table.Index".
    /// </summary>
    public HashSet<string> Objects { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Quoted identifiers are enabled. Any parse error fails the assertion, and the message lists
    /// each error with its line.
    /// </summary>
    public static TSqlScript Parse(string sql)
    {
        var fragment = new TSql160Parser(initialQuotedIdentifiers: true).Parse(new StringReader(sql), out var errors);
        Assert.True(errors.Count == 0, string.Join(Environment.NewLine, errors.Select(e => $"{e.Line}: {e.Message}")));
        return (TSqlScript)fragment;
    }

    /// <summary>
    /// A table T with a nullable Int column C gives the strings "T" and "T.C Int True". Sorting
    /// makes two states equal regardless of the order they were built in.
    /// </summary>
    public IEnumerable<string> Snapshot() =>
        Objects.Concat(Tables.SelectMany(t => t.Value.Select(c => $"{t.Key}.{c.Key} {c.Value.Type} {c.Value.Nullable}").Prepend(t.Key))).Order();

    public void Apply(string sql)
    {
        // Statements from every batch are flattened, so GO separators make no difference.
        foreach (var statement in Parse(sql).Batches.SelectMany(b => b.Statements))
        {
            switch (statement)
            {
                case CreateTableStatement s:
                    // Dictionary.Add throws if the same table is created twice.
                    Tables.Add(s.SchemaObjectName.BaseIdentifier.Value, []);
                    AddColumns(s.SchemaObjectName, s.Definition.ColumnDefinitions);
                    break;
                case AlterTableAddTableElementStatement s:
                    AddColumns(s.SchemaObjectName, s.Definition.ColumnDefinitions);
                    break;
                case AlterTableDropTableElementStatement s:
                    // Only column drops are tracked; dropping a constraint changes nothing here.
                    foreach (var element in s.AlterTableDropTableElements.Where(e => e.TableElementType == TableElementType.Column))
                    {
                        Assert.True(Tables[s.SchemaObjectName.BaseIdentifier.Value].Remove(element.Name.Value), element.Name.Value);
                    }
                    break;
                case DropTableStatement s:
                    foreach (var table in s.Objects.Select(o => o.BaseIdentifier.Value))
                    {
                        // A dropped table takes its indexes with it.
                        Assert.True(Tables.Remove(table), table);
                        // Removes every entry whose prefix is "index" followed by this table's
                        // name.
                        Objects.RemoveWhere(o => o.StartsWith($"index {table}.", StringComparison.OrdinalIgnoreCase));
                    }
                    break;
                case CreateTypeTableStatement s:
                    Objects.Add("type " + s.Name.BaseIdentifier.Value);
                    break;
                case DropTypeStatement s:
                    Assert.True(Objects.Remove("type " + s.Name.BaseIdentifier.Value));
                    break;
                case CreateProcedureStatement s:
                    Objects.Add("procedure " + s.ProcedureReference.Name.BaseIdentifier.Value);
                    break;
                case DropProcedureStatement s:
                    s.Objects.ToList().ForEach(o => Assert.True(Objects.Remove("procedure " + o.BaseIdentifier.Value)));
                    break;
                case CreateIndexStatement s:
                    // Keyed by table and index name, which lets a table drop remove its indexes by
                    // prefix.
                    Objects.Add($"index {s.OnName.BaseIdentifier.Value}.{s.Name.Value}");
                    break;
                case DropIndexStatement s:
                    // Only clauses of the DropIndexClause type are handled; other clause types are
                    // skipped.
                    foreach (var clause in s.DropIndexClauses.OfType<DropIndexClause>())
                    {
                        Assert.True(Objects.Remove($"index {clause.Object.BaseIdentifier.Value}.{clause.Index.Value}"));
                    }
                    break;
            }
        }
    }

    private void AddColumns(SchemaObjectName table, IEnumerable<ColumnDefinition> columns)
    {
        foreach (var column in columns)
        {
            // A column with no NULL or NOT NULL constraint counts as nullable, so "Name
            // nvarchar(50)" is recorded as nullable. SingleOrDefault throws if a column has two
            // such constraints.
            var nullable = column.Constraints.OfType<NullableConstraintDefinition>().SingleOrDefault()?.Nullable ?? true;
            // Only the base type is kept, with lengths and precision dropped. A column type that
            // is not a SqlDataTypeReference makes the cast throw.
            Tables[table.BaseIdentifier.Value].Add(column.ColumnIdentifier.Value, (((SqlDataTypeReference)column.DataType).SqlDataTypeOption, nullable));
        }
    }
}
