/*
 * Runs text SQL through the shared executor and turns each returned DataTable row into a new
 * object by copying columns onto properties with the same name. The query helpers turn an optional
 * name-to-value dictionary into parameter objects and pass the result table to MapToObject.
 * Depending on the helper, that gives a list, the first row, or null. The IN and NOT IN builders
 * return a SQL fragment and a dictionary whose keys match the placeholders in that fragment, so
 * callers pass that dictionary back into a query method along with the fragment.
 * AppendWhereIfNotNullOrEmpty adds the WHERE keyword only when the caller's clause lacks one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static System.Activator;

namespace Dorvatix.CMS.AiAssistant.Data;

/// <summary>
/// Provides methods for relational data access and, optionally deserializing DataTables into objects.
/// </summary>
internal abstract partial class RepositoryBase
{
    /// <summary>
    /// Every query method in both parts of this partial class goes through this one executor.
    /// </summary>
    protected RepositoryBase(IDbExecutor dbExecutor)
    {
        DbExecutor = dbExecutor;
    }

    public IDbExecutor DbExecutor { get; }

    /// <summary>
    /// Projects the many asynchronous.
    /// </summary>
    /// <typeparam name="TModel">The type of the object to map to.</typeparam>
    /// <param name="sqlQuery">The SQL query.</param>
    /// <param name="parameters">The parameters.</param>
    /// <param name="cancellationToken">The token used to request cancellation of the asynchronous operation.</param>
    /// <returns>
    /// List of the TModel.
    /// </returns>
    public async Task<List<TModel>> ProjectManyAsync<TModel>(string sqlQuery, Dictionary<string, object> parameters = null, CancellationToken cancellationToken = default)
        where TModel : class
    {
        var models = new List<TModel>();
        // A null dictionary sends an empty parameter array directly, which matches what
        // BuildDbParameters would return for null.
        var result = parameters == null
            ? await DbExecutor.ExecuteQueryAsync(sqlQuery, CommandType.Text, Array.Empty<IDbDataParameter>(), cancellationToken)
            : await DbExecutor.ExecuteQueryAsync(sqlQuery, CommandType.Text, BuildDbParameters(parameters), cancellationToken);

        // Rows are mapped in the order the query returns them, and an empty table gives an empty
        // list rather than null.
        foreach (DataRow row in result.Rows)
        {
            models.Add(MapToObject<TModel>(row));
        }

        return models;
    }
    
    public async Task<TModel> ProjectOneAsync<TModel>(string sqlQuery, Dictionary<string, object> parameters = null, CancellationToken cancellationToken = default)
            where TModel : class
    {
        var result = parameters == null
            ? await DbExecutor.ExecuteQueryAsync(sqlQuery, CommandType.Text, Array.Empty<IDbDataParameter>(), cancellationToken)
            : await DbExecutor.ExecuteQueryAsync(sqlQuery, CommandType.Text, BuildDbParameters(parameters), cancellationToken);

        // Only the first row is mapped and any further rows are ignored, so which row is returned
        // depends on the query's own ordering; no rows gives null.
        return result.Rows.Count > 0 ? MapToObject<TModel>(result.Rows[0]) : null;
    }
    
    /// <summary>
    /// Synchronous counterpart of ProjectOneAsync, with the same first-row-or-null rule.
    /// </summary>
    public TModel ProjectOne<TModel>(string sqlQuery, Dictionary<string, object> parameters = null)
        where TModel: class
    {
        var result = parameters == null
            ? DbExecutor.ExecuteQuery(sqlQuery, CommandType.Text, Array.Empty<IDbDataParameter>())
            : DbExecutor.ExecuteQuery(sqlQuery, CommandType.Text, BuildDbParameters(parameters));
        return result.Rows.Count > 0 ? MapToObject<TModel>(result.Rows[0]) : null;
    }

    public async Task<TModel> ProjectByIdAsync<TModel>(string sqlQuery, Guid id, CancellationToken cancellationToken = default)
            where TModel : class
    {
        // Exactly one parameter, named id, is supplied, so the query text must refer to that
        // placeholder and cannot take other parameters.
        var result = await DbExecutor.ExecuteQueryAsync(
            sqlQuery,
            CommandType.Text, 
            [
                SqlParameterHelper.CreateGuidParameter("id", id)
            ],
            cancellationToken);

        return result.Rows.Count == 0 ? null : MapToObject<TModel>(result.Rows[0]);
    }
    /// <summary>
    /// Returns the first column of the first row from ExecuteScalarAsync, and a null result becomes
    /// 0. A null dictionary is allowed because BuildDbParameters turns it into an empty array. The
    /// scalar is unboxed directly to int, so the query must yield an int value, as COUNT(*) does.
    /// </summary>
    public async Task<int> CountAsync(string sqlQuery, Dictionary<string, object> parameters, CancellationToken cancellationToken = default)
    {
        var sqlParameters = BuildDbParameters(parameters);
        var result = await DbExecutor.ExecuteScalarAsync(sqlQuery, System.Data.CommandType.Text, sqlParameters, cancellationToken);
        return result == null ? 0 : (int)result;
    }

    /// <summary>
    /// Build IDbDataParameter array from parameters.
    /// </summary>
    protected static (string[] names, IDbDataParameter[] sqlParams) BuildParameters(params object[] parameters)
    {
        // Names are positional: three values give @__filter__p_0, @__filter__p_1 and
        // @__filter__p_2, and names[i] always pairs with sqlParams[i]. Unlike the keys from
        // BuildFilterByListItem, these names carry the @ sign.
        var paramObjs = new IDbDataParameter[parameters.Length];
        var names = new string[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
        {
            var name = $"@__filter__p_{i}";
            names[i] = name;
            paramObjs[i] = SqlParameterHelper.CreateParameter(name, parameters[i]);
        }
        return (names, paramObjs);
    }

    protected static IDbDataParameter[] BuildDbParameters(Dictionary<string, object> parameters)
    {
        if (parameters == null)
        {
            return Array.Empty<IDbDataParameter>();
        }

        // Each key is used unchanged as the parameter name, so keys must match how the SQL text
        // refers to them.
        var sqlParameters = new List<IDbDataParameter>(parameters.Count);
        foreach (var parameter in parameters)
        {
            sqlParameters.Add(SqlParameterHelper.CreateParameter(parameter.Key, parameter.Value));
        }

        return sqlParameters.ToArray();
    }

    /// <summary>
    /// Maps a DataRow to an object. Column names must equal property names in the object.
    /// </summary>
    /// <typeparam name="TResult">Result type.</typeparam>
    /// <param name="dataRow">The DataRow.</param>
    /// <returns>The mapped object.</returns>
    protected TResult MapToObject<TResult>(DataRow dataRow)
            where TResult : class
    {
        // Create the object instance with all fields as default values.
        var obj = CreateInstance<TResult>();

        // The instance comes from Activator.CreateInstance through the static import, so TResult
        // needs a public parameterless constructor. Every public property is then visited, and
        // DataColumnCollection lookups ignore case when columns are matched by name.
        foreach (var prop in typeof(TResult).GetProperties())
        {
            // Ignore properties with a NotMappedAttribute.
            if (prop.GetCustomAttributes(typeof(NotMappedAttribute), true).Any())
            {
                continue;
            }

            // Ignore properties with no matching column in the DataRow.
            if (!dataRow.Table.Columns.Contains(prop.Name))
            {
                continue;
            }

            // Retrieve value of the row's column. SetValue() will convert if possible.
            if (dataRow[prop.Name] is DBNull)
            {
                // A DBNull column becomes null, which suits reference types and Nullable<T>
                // properties.
                prop.SetValue(obj, null);
            }
            else
            {
                // This is non-null only for Nullable<T> properties; for any other property type it
                // is null.
                var underlyingType = Nullable.GetUnderlyingType(prop.PropertyType);

                // Convert nullable enumerations from Integer
                if (prop.PropertyType.IsGenericType &&
                    prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) &&
                    underlyingType != null &&
                    underlyingType.IsEnum)
                {
                    // Example: a column holding 2 mapped onto a Status? property becomes (Status)2
                    // through Enum.ToObject. That is needed because a boxed int is not itself a
                    // nullable enum value.
                    prop.SetValue(obj, Enum.ToObject(underlyingType, dataRow[prop.Name]));
                }
                else
                {
                    // Every other non-null value, including values for non-nullable enum
                    // properties, is passed straight to SetValue.
                    prop.SetValue(obj, dataRow[prop.Name]);
                }
            }
        }

        return obj;
    }

    /// <summary>
    /// Append the Where if not null or empty.
    /// </summary>
    /// <param name="sqlQuery">The SQL query.</param>
    /// <param name="sqlWhere">The SQL where.</param>
    protected void AppendWhereIfNotNullOrEmpty(StringBuilder sqlQuery, string sqlWhere)
    {
        // Null, empty or whitespace-only clauses leave the builder unchanged.
        if (string.IsNullOrWhiteSpace(sqlWhere))
        {
            return;
        }

        // The check ignores leading whitespace and letter case, so "  where x = 1" is appended as
        // given, while "x = 1" becomes "WHERE x = 1". Nothing is inserted before WHERE, so the
        // builder should already end with a space or a line break.
        if (!sqlWhere.Trim().StartsWith("WHERE", StringComparison.OrdinalIgnoreCase))
        {
            sqlQuery.Append("WHERE ");
        }

        sqlQuery.Append(sqlWhere);
    }

    /// <summary>
    /// Build the sql where " IN (Composite ID's)"
    /// </summary>
    /// <typeparam name="T">Member type e.g. integer or string</typeparam>
    /// <param name="columnName">Column Name</param>
    /// <param name="values">List of items</param>
    /// <param name="parameters">An out param for the parameter objects</param>
    /// <param name="parameterNamePrefix">(Optional) The parameter name prefix. Default is __p</param>
    /// <returns>StringBuilder</returns>
    protected static StringBuilder BuildSqlWhereIn<T>(string columnName, IEnumerable<T> values, out Dictionary<string, object> parameters, string parameterNamePrefix = null)
    {
        // An empty list returns an empty builder and an empty dictionary instead of "col IN ()",
        // so callers can tell an absent filter by an empty builder. The sequence is enumerated
        // here by Any and again while the fragment is built.
        if (values.Any())
        {
            return BuildFilterByListItem(
                columnName,
                MembershipOperators.In,
                values,
                out parameters,
                parameterNamePrefix);
        }
        parameters = new Dictionary<string, object>();
        return new StringBuilder();
    }

    /// <summary>
    /// Build the sql where " NOT IN (Composite ID's)"
    /// </summary>
    /// <typeparam name="T">Member type e.g. integer or string</typeparam>
    /// <param name="columnName">Column Name</param>
    /// <param name="values">List of items</param>
    /// <param name="parameters">An out param for the parameter objects</param>
    /// <param name="parameterNamePrefix">(Optional) The parameter name prefix. Default is __p</param>
    /// <returns>StringBuilder</returns>
    protected static StringBuilder BuildSqlWhereNotIn<T>(string columnName, IEnumerable<T> values, out Dictionary<string, object> parameters, string parameterNamePrefix = null)
    {
        // As with the IN variant, an empty list yields an empty builder and an empty dictionary
        // (from BuildFilterByListItem) instead of " col NOT IN ()".
        return BuildFilterByListItem(
            columnName,
            MembershipOperators.NotIn,
            values,
            out parameters,
            parameterNamePrefix);
    }

    private static StringBuilder BuildFilterByListItem<T>(string columnName, MembershipOperators membershipOperator, IEnumerable<T> values, out Dictionary<string, object> parameters, string parameterNamePrefix = null)
    {
        // Turns the enum into the SQL keyword written between the column and the list.
        var @operator = membershipOperator switch
        {
            MembershipOperators.In => "IN",
            MembershipOperators.NotIn => "NOT IN"
        };

        parameters = new Dictionary<string, object>();
        // Example: with a null prefix and values 7 and 9 on column Status, the fragment is "
        // Status IN (@__p0,@__p1)" and the dictionary holds "__p0" = 7 and "__p1" = 9. The keys
        // leave out the @ that the fragment adds.
        parameterNamePrefix ??= "__p";  // Property key names cannot start with digit.
        // The column name is written into the SQL text directly, while the values only ever reach
        // the query as parameters.
        var where = new StringBuilder($" {columnName} {@operator} (");
        var indexBase = 0;
        foreach (var value in values)
        {
            // A comma goes before every placeholder except the first.
            if (indexBase != 0) { where.Append(','); }
            var parameterIndex = indexBase;
            var parameterName = $"{parameterNamePrefix}{parameterIndex}";
            where.Append('@').Append(parameterName);
            // Keys are unique within one call because the index keeps rising, but two fragments
            // built with the same prefix produce clashing keys when merged into one query.
            parameters[parameterName] = value;
            ++indexBase;
        }
        // An empty list gives no fragment rather than " col IN ()", which isn't valid SQL.
        if (indexBase == 0) { return new StringBuilder(); }
        where.Append(')');
        return where;
    }
}
