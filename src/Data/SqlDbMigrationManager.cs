/*
 * Brings the database up to date by running each registered migrator whose version is above the
 * stored one. The version is the RETURN value of spDorvatixAiToolsVersionGet, which Migrate first
 * creates returning 0 if it is absent, then reads through the executor. Each migrator runs in its
 * own transaction on one shared connection. The procedure is altered to that migrator's version
 * inside the same transaction, so the schema change and the version commit or roll back together.
 */
using EPiServer.Data.Providers.Internal;
using EPiServer.Logging;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Dorvatix.CMS.AiAssistant.Data;

internal class SqlDbMigrationManager : IDbMigrationManager
{
    public const int InitialVersion = 0;

    private readonly IDbExecutor _dbExecutor;
    private readonly IEnumerable<IDbMigrator> _dbMigrators;
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(SqlDbMigrationManager));

    public SqlDbMigrationManager(IDbExecutor dbExecutor, IEnumerable<IDbMigrator> dbMigrators)
    {
        _dbExecutor = dbExecutor;
        _dbMigrators = dbMigrators;
    }

    private int GetDbVersion() => _dbExecutor.ExecuteStoredProcedure("[dbo].spDorvatixAiToolsVersionGet");

    private bool CreateVersionStoredProcedureIfNotExist()
    {
        const string commandText =
            @"
IF OBJECT_ID(N'[dbo].spDorvatixAiToolsVersionGet', N'P') IS NULL
BEGIN
    EXEC(N'
        CREATE PROCEDURE [dbo].spDorvatixAiToolsVersionGet
        AS
        BEGIN
            RETURN 0;
        END
    ');
END";

        return _dbExecutor.ExecuteNonQuery(commandText, CommandType.Text);
    }

    /// <summary>
    /// Returns false instead of throwing when the ALTER fails, which makes Migrate roll back that
    /// migrator's transaction.
    /// </summary>
    public bool UpdateDbVersion(int version, DbTransaction transaction)
    {
        try
        {
            var commandText = $@"ALTER PROCEDURE [dbo].spDorvatixAiToolsVersionGet AS RETURN {version}";
            return _dbExecutor.ExecuteNonQuery(commandText, CommandType.Text, transaction);

        }
        catch (Exception)
        {
            Logger.Log(Level.Error, $"Update migration version {version} failed.");
            return false;
        }
    }

    /// <summary>
    /// Example: with stored version 2 and migrators 1, 3 and 4, this yields 3 then 4, in ascending
    /// order.
    /// </summary>
    private IEnumerable<IDbMigrator> GetDbMigrators(int version) 
        => _dbMigrators.Where(x => x.Version > version).OrderBy(x => x.Version);

    public void Migrate()
    {
        if (!CreateVersionStoredProcedureIfNotExist())
        {
            Logger.Log(Level.Error, "Create the version stored procedure failed.");
            return;
        }

        var version = GetDbVersion();
        using var connection = _dbExecutor.CreateConnection();
        connection.Open();

        // A false result from Install or UpdateDbVersion, or an exception, rolls back that step and
        // ends the run, so the stored version stays at the last committed migrator.
        foreach (var migrator in GetDbMigrators(version))
        {
            using var transaction = connection.BeginTransaction();
            try
            {
                if (migrator.Install(transaction) && UpdateDbVersion(migrator.Version, transaction))
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                    Logger.Log(Level.Error, $"Migrate database version {migrator.Version} failed.");
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Level.Error, ex.Message);
                transaction.Rollback();
                return;
            }
        }
    }
}
