/*
 * Data access helper that creates connections and commands and runs queries, non-queries, scalars,
 * stored procedures and embedded scripts. Calls go either on their own or inside a caller's
 * connection or transaction. A caller that holds a transaction uses the overloads taking it, so
 * every statement joins that transaction. Sync and async versions report results in different
 * types.
 */
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace Dorvatix.CMS.AiAssistant.Data;

public interface IDbExecutor
{
    DbConnection CreateConnection();

    DbCommand CreateCommand(string commandText, CommandType commandType, DbConnection connection, params IDbDataParameter[] parameters);

    /// <summary>
    /// Binds the command to the transaction rather than to a bare connection.
    /// </summary>
    DbCommand CreateCommand(string commandText, CommandType commandType, DbTransaction transaction, params IDbDataParameter[] parameters);

    DataTable ExecuteQuery(string commandText, CommandType commandType, params IDbDataParameter[] parameters);

    /// <summary>
    /// The sync non-query returns bool, while ExecuteNonQueryAsync returns an int, so switching
    /// between them changes how results are checked.
    /// </summary>
    bool ExecuteNonQuery(string commandText, CommandType commandType, params IDbDataParameter[] parameters);

    bool ExecuteNonQuery(string commandText, CommandType commandType, DbTransaction transaction, params IDbDataParameter[] parameters);

    /// <summary>
    /// The value comes back through the out argument, while the bool reports the call's own
    /// outcome. The async version returns the object directly.
    /// </summary>
    bool ExecuteScalar(string commandText, CommandType commandType, out object value, params IDbDataParameter[] parameters);

    /// <summary>
    /// returnValue comes before the params array, so a caller passing parameters must give it
    /// positionally or name the array.
    /// </summary>
    int ExecuteStoredProcedure(string commandText, int returnValue = -1, params IDbDataParameter[] parameters);

    int ExecuteStoredProcedure(string commandText, DbConnection connection, int returnValue = -1, params IDbDataParameter[] parameters);

    /// <summary>
    /// Runs a script read from the named assembly resource inside the given transaction.
    /// </summary>
    bool ExecuteEmbeddedScript(Assembly assembly, string resourceFullName, DbTransaction transaction);

    DbParameter CreateInputParameter(string parameterName, DbType dbType, object value);

    /// <summary>
    /// The async methods take a plain array rather than params.
    /// </summary>
    Task<DataTable> ExecuteQueryAsync(
        string commandText,
        CommandType commandType,
        IDbDataParameter[] parameters,
        CancellationToken cancellationToken = default);

    Task<int> ExecuteNonQueryAsync(
        string commandText,
        CommandType commandType,
        IDbDataParameter[] parameters,
        CancellationToken cancellationToken = default);

    Task<int> ExecuteNonQueryAsync(
        string commandText,
        CommandType commandType,
        DbTransaction transaction,
        IDbDataParameter[] parameters,
        CancellationToken cancellationToken = default);

    Task<object> ExecuteScalarAsync(
        string commandText,
        CommandType commandType,
        IDbDataParameter[] parameters,
        CancellationToken cancellationToken = default);
}
