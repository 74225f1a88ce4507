/*
 * Runs SQL for synchronous and asynchronous queries, non-queries, scalars, stored procedures and
 * embedded scripts, all against one connection string resolved at construction. Every command is
 * built by one of the two CreateCommand overloads, which attach the parameters. The connection
 * overload also sets the configured timeout, and the transaction overload enlists the command in
 * the caller's transaction. Methods not given a connection or transaction open and dispose their
 * own connection per call. Each public method logs a failure together with its SQL text and
 * rethrows, so callers still receive the original exception.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using Dorvatix.CMS.AiAssistant.Configuration;
using EPiServer.Data.Providers.Internal;
using EPiServer.Logging;
using Microsoft.Data.SqlClient;

namespace Dorvatix.CMS.AiAssistant.Data;

internal class SqlDbExecutor : IDbExecutor
{
    private readonly DorvatixOptions _options;
    private readonly string _connectionString;

    ILogger _logger;

    public SqlDbExecutor(DorvatixOptions options, IDatabaseConnectionResolver databaseConnectionResolver)
    {
        _options = options;
        // Resolved once here, so every connection this class opens, including those from
        // CreateConnection, uses this same string.
        _connectionString = databaseConnectionResolver.Resolve().ConnectionString;
    }

    private ILogger Logger => _logger ??= LogManager.GetLogger(typeof(SqlDbExecutor));

    /// <summary>
    /// Added to every stored procedure call so the procedure's RETURN value can be read after it
    /// runs; its name must match the one GetReturnValue looks up.
    /// </summary>
    private static SqlParameter CreateReturnValueParameter() =>
        new()
        {
            ParameterName = "@ReturnValue",
            DbType = DbType.Int32,
            Direction = ParameterDirection.ReturnValue
        };

    /// <summary>
    /// Reads the return-value parameter after the command has run; Convert.ToInt32 with the
    /// invariant culture turns the boxed value into an int.
    /// </summary>
    private static int GetReturnValue(DbCommand command) => 
        Convert.ToInt32(command.Parameters["@ReturnValue"].Value, CultureInfo.InvariantCulture);

    public DbConnection CreateConnection() => new SqlConnection(_connectionString);

    public DbCommand CreateCommand(string commandText, CommandType commandType, DbConnection connection, params IDbDataParameter[] parameters)
    {
        // The cast requires a SqlConnection, such as one from CreateConnection; any other
        // DbConnection throws InvalidCastException here.
        var command = ((SqlConnection)connection).CreateCommand();
        command.CommandText = commandText;
        command.CommandType = commandType;
        // Timeout in seconds from the add-on options, applied to every command built on a
        // connection.
        command.CommandTimeout = _options.AiAssistantOptions.CommandTimeout;

        if (parameters.Length > 0)
        {
            command.Parameters.AddRange(parameters);
        }

        return command;
    }

    /// <summary>
    /// Builds the command on the connection that owns the transaction, so the caller must keep that
    /// connection open until commit or rollback.
    /// </summary>
    public DbCommand CreateCommand(string commandText, CommandType commandType, DbTransaction transaction, params IDbDataParameter[] parameters)
    {
        var command = (SqlTransaction)transaction;
        var sqlCommand = command.Connection.CreateCommand();
        sqlCommand.CommandText = commandText;
        sqlCommand.CommandType = commandType;
        // SqlClient refuses to run a command on a connection with a pending transaction unless
        // this property names that transaction.
        sqlCommand.Transaction = command;

        if (parameters.Length > 0)
        {
            sqlCommand.Parameters.AddRange(parameters);
        }

        return sqlCommand;
    }

    public DataTable ExecuteQuery(string commandText, CommandType commandType, params IDbDataParameter[] parameters)
    {
        var dataSet = new DataSet();

        try
        {
            using var openConnection = new SqlConnection(_connectionString);
            openConnection.Open();
            using var command = (SqlCommand)CreateCommand(commandText, commandType, openConnection, parameters);
            using var adapter = new SqlDataAdapter(command);
            // The connection is already open, so Fill leaves it open; every result set lands in
            // the DataSet, but only the first table is returned.
            adapter.Fill(dataSet);
            // A command that yields no result set leaves Tables empty, so this index throws, and
            // the exception is logged and rethrown.
            return dataSet.Tables[0];
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, "Execute query failed with the following SQL script: " + commandText, ex);
            throw;
        }
    }

    public bool ExecuteNonQuery(string commandText, CommandType commandType, params IDbDataParameter[] parameters)
    {
        return ExecuteNonQuery(commandText, commandType, null, parameters);
    }

    /// <summary>
    /// Returns true once the command has run and discards the affected-row count; any failure is
    /// logged and rethrown, so this method never returns false.
    /// </summary>
    public bool ExecuteNonQuery(string commandText, CommandType commandType, DbTransaction transaction, params IDbDataParameter[] parameters)
    {
        try
        {
            if (transaction == null)
            {
                using var connection = CreateConnection();
                connection.Open();
                using var command = CreateCommand(commandText, commandType, connection, parameters);
                command.ExecuteNonQuery();
            }
            else
            {
                // Runs on the caller's connection and transaction; commit, rollback and disposal
                // of both stay with the caller.
                using var command = CreateCommand(commandText, commandType, transaction, parameters);
                command.ExecuteNonQuery();
            }

            return true;
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, "Execute non-query failed with the following SQL script: " + commandText, ex);
            throw;
        }
    }

    public bool ExecuteScalar(string commandText, CommandType commandType, out object value, params IDbDataParameter[] parameters)
    {
        try
        {
            using var connection = new SqlConnection(_connectionString);
            connection.Open();
            using var command = CreateCommand(commandText, commandType, connection, parameters);
            // Holds the first column of the first row, null when there are no rows, or
            // DBNull.Value for a SQL NULL.
            value = command.ExecuteScalar();
            return true;

        }
        catch (Exception ex)
        {
            value = null;
            Logger.Log(Level.Error, "Execute scalar failed with the following SQL script: " + commandText, ex);
            throw;
        }
    }

    public int ExecuteStoredProcedure(string commandText, int returnValue = -1, params IDbDataParameter[] parameters)
    {
        using var connection = CreateConnection();
        connection.Open();
        return ExecuteStoredProcedure(commandText, connection, returnValue, parameters);
    }

    public int ExecuteStoredProcedure(string commandText, DbConnection connection, int returnValue = -1, params IDbDataParameter[] parameters)
    {
        try
        {
            var sqlConnection = (SqlConnection)connection;
            var returnValueParameter = CreateReturnValueParameter();

            // The return-value parameter goes after the caller's parameters; Append builds a new
            // sequence, so the caller's array is left unchanged.
            using var command = CreateCommand(commandText, CommandType.StoredProcedure, sqlConnection,
                parameters.Append(returnValueParameter).ToArray());
            command.ExecuteNonQuery();
            // Example: a procedure ending in RETURN 3 makes this return 3, and one with no RETURN
            // statement yields SQL Server's default of 0.
            return GetReturnValue(command);
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, $"Execute stored procedure failed with the following SQL script: {commandText}", ex);
            throw;
        }
    }

    /// <summary>
    /// Returns false only when the resource is missing. Otherwise the whole script is read and run
    /// as separate batches in the given transaction, which may be null so that each batch runs on
    /// its own connection.
    /// </summary>
    public bool ExecuteEmbeddedScript(Assembly assembly, string resourceFullName, DbTransaction transaction)
    {
        Stream? stream = assembly.GetManifestResourceStream(resourceFullName);
        if (stream == null)
        {
            Logger.Log(Level.Error, "Embedded script not found with the following name: " + resourceFullName);
            return false;
        }

        using var streamReader = new StreamReader(stream);
        // Splits on lines holding only GO, in any letter case and with surrounding whitespace,
        // because GO separates batches on the client and the server does not accept it. Example:
        // "CREATE TABLE T(...)\nGO\nINSERT ..." becomes two batches, while a GO inside a longer
        // line is not a separator.
        var commands = System.Text.RegularExpressions.Regex.Split(streamReader.ReadToEnd(), "^\\s*GO\\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline).ToList();

        var hasSucceeded = true;
        // Segments that are empty or only whitespace, such as the text after a trailing GO, are
        // skipped.
        foreach (var command in commands.Where(command => !string.IsNullOrWhiteSpace(command)))
        {
            // ExecuteNonQuery rethrows on failure, so a failing batch ends the loop with an
            // exception rather than a false result.
            hasSucceeded &= ExecuteNonQuery(command, CommandType.Text, transaction);
        }

        return hasSucceeded;
    }

    public DbParameter CreateInputParameter(string parameterName, DbType dbType, object value) => new SqlParameter()
    {
        ParameterName = parameterName,
        DbType = dbType,
        Value = value,
        Direction = ParameterDirection.Input
    };

    public async Task<DataTable> ExecuteQueryAsync(string commandText, CommandType commandType, IDbDataParameter[] parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            await using var command = (SqlCommand)CreateCommand(commandText, commandType, connection, parameters);
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var dataTable = new DataTable();
            dataTable.Load(reader);
            return dataTable;
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, "Execute query failed with the following SQL script: " + commandText, ex);
            throw;
        }
    }

    public Task<int> ExecuteNonQueryAsync(string commandText, CommandType commandType, IDbDataParameter[] parameters, CancellationToken cancellationToken = default) => 
        ExecuteNonQueryAsync(commandText, commandType, null, parameters, cancellationToken);

    /// <summary>
    /// Returns the affected-row count. A null transaction opens a dedicated connection; otherwise
    /// the caller's transaction and its connection are used.
    /// </summary>
    public async Task<int> ExecuteNonQueryAsync(string commandText, CommandType commandType, DbTransaction transaction, IDbDataParameter[] parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            if (transaction == null)
            {
                await using var connection = CreateConnection();
                await connection.OpenAsync(cancellationToken);
                await using var command = CreateCommand(commandText, commandType, connection, parameters);
                return await command.ExecuteNonQueryAsync(cancellationToken);
            }
            else
            {
                await using var command = CreateCommand(commandText, commandType, transaction, parameters);
                return await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, "Execute non-query failed with the following SQL script: " + commandText, ex);
            throw;
        }
    }

    public async Task<object> ExecuteScalarAsync(string commandText, CommandType commandType, IDbDataParameter[] parameters, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            await using var command = CreateCommand(commandText, commandType, connection, parameters);
            return await command.ExecuteScalarAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, "Execute scalar failed with the following SQL script: " + commandText, ex);
            throw;
        }
    }
}
