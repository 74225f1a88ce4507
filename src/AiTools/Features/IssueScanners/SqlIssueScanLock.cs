/*
 * Serialises content-issue scans through one exclusive SQL Server application lock on a shared
 * resource name, so that only one holder exists at a time across every server using the database.
 * AcquireAsync opens its own connection and blocks until the lock is granted. It then returns a
 * handle that owns that open connection. The caller must dispose the handle, which releases the
 * lock on that same connection and then closes it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

/// <summary>
/// Serialises issue scans using a SQL Server application lock (<c>sp_getapplock</c>) so only a single scan runs at
/// a time across the app.
/// </summary>
/// <remarks>
/// The lock connection is kept open for the lifetime of the returned handle; sp_releaseapplock is called when the
/// handle is disposed.
/// </remarks>
internal class SqlIssueScanLock : IIssueScanLock
{
    /// <summary>
    /// Every server must use this exact name, because only callers naming the same resource contend
    /// for the same lock.
    /// </summary>
    internal const string Resource = "Dorvatix.CMS.AiAssistant.IssueScanner";

    /// <summary>
    /// A lock timeout of -1 waits without limit, and the procedure's return code is selected so
    /// that ExecuteScalarAsync can read it.
    /// </summary>
    private const string AcquireSql = @"
DECLARE @result INT;
EXEC @result = sp_getapplock @Resource = @resource, @LockMode = 'Exclusive', @LockOwner = 'Session', @LockTimeout = -1;
SELECT @result;";

    private const string ReleaseSql = @"EXEC sp_releaseapplock @Resource = @resource, @LockOwner = 'Session';";

    private readonly IDbExecutor _dbExecutor;

    public SqlIssueScanLock(IDbExecutor dbExecutor)
    {
        _dbExecutor = dbExecutor;
    }

    public async Task<IAsyncDisposable> AcquireAsync(CancellationToken cancellationToken)
    {
        var connection = _dbExecutor.CreateConnection();
        try
        {
            await connection.OpenAsync(cancellationToken);

            await using var cmd = CreateCommand(AcquireSql, connection);
            cmd.CommandTimeout = 0; // wait indefinitely for the lock to become available

            var result = Convert.ToInt32(await cmd.ExecuteScalarAsync(cancellationToken));
            // A negative code means the lock was not granted, so no handle is returned.
            if (result < 0)
                throw new InvalidOperationException($"Could not acquire the issue scanner lock (sp_getapplock returned {result}).");

            return new Releaser(this, connection);
        }
        catch
        {
            // Any failure, including cancellation while waiting, disposes the connection so it is
            // not leaked, then rethrows the exception.
            await connection.DisposeAsync();
            throw;
        }
    }

    private DbCommand CreateCommand(string sql, DbConnection connection)
    {
        return _dbExecutor.CreateCommand(
            sql,
            CommandType.Text,
            connection,
            new IDbDataParameter[] { _dbExecutor.CreateInputParameter("resource", DbType.String, Resource) });
    }

    private sealed class Releaser : IAsyncDisposable
    {
        private readonly SqlIssueScanLock _owner;
        private readonly DbConnection _connection;

        public Releaser(SqlIssueScanLock owner, DbConnection connection)
        {
            _owner = owner;
            _connection = connection;
        }

        /// <summary>
        /// Because the lock is owned by the session, the release must run on the connection that
        /// acquired it. The finally block still disposes that connection if the release throws.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                await using var cmd = _owner.CreateCommand(ReleaseSql, _connection);
                await cmd.ExecuteNonQueryAsync();
            }
            finally
            {
                await _connection.DisposeAsync();
            }
        }
    }
}
