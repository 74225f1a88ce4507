/*
 * Runs non-query text commands through the shared executor, with or without a transaction the
 * caller owns. It also calls a stored procedure that takes one table-valued parameter. That path
 * does not go through the executor's command methods: it takes a new connection from the executor,
 * requires it to be a SqlConnection, opens it, and disposes both command and connection when the
 * method ends.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorvatix.CMS.AiAssistant.Data;

internal abstract partial class RepositoryBase
{
    public Task<int> ExecuteNonQueryAsync(string commandText, IDbDataParameter[] parameters, CancellationToken cancellationToken = default)
    {
        // Passing null as the transaction runs the command outside any transaction.
        return DbExecutor.ExecuteNonQueryAsync(commandText, CommandType.Text, null, parameters, cancellationToken);
    }
    
    public Task<int> ExecuteNonQueryAsync(string commandText, DbTransaction transaction, IDbDataParameter[] parameters, CancellationToken cancellationToken = default)
    {
        return DbExecutor.ExecuteNonQueryAsync(commandText, CommandType.Text, transaction, parameters, cancellationToken);
    }
    
    public async Task ExecuteTvpAsync(
        string procedureName,
        string parameterName,        // e.g. "@favorites"
        string typeName,             // e.g. "dbo.IdList"
        DataTable table,
        CancellationToken cancellationToken = default)
    {
        // Get a connection from your executor
        await using var connection = DbExecutor.CreateConnection();
        // Structured parameters exist only in SqlClient, so other connection types are rejected
        // before anything is opened.
        if (connection is not SqlConnection sqlConn)
        {
            throw new InvalidOperationException("IDbExecutor returned a non-SQL connection.");
        }

        await sqlConn.OpenAsync(cancellationToken);

        // Use the same provider as the executor
        await using var cmdNoTx = new SqlCommand(procedureName, sqlConn);
        cmdNoTx.CommandType = CommandType.StoredProcedure;

        // The DataTable's columns must line up in order and type with the user-defined table type
        // named by typeName, and Structured marks the value as table-valued.
        var p = cmdNoTx.Parameters.AddWithValue(parameterName, table);
        p.SqlDbType = SqlDbType.Structured;
        p.TypeName = typeName;

        // The procedure runs on its own connection, so it does not join a transaction that was
        // passed to the other overloads.
        await cmdNoTx.ExecuteNonQueryAsync(cancellationToken);
    }
}
