/*
 * Stores key/value settings. Each row holds one key and optional boolean, integer, decimal and
 * string values. Reads by one key or by a set of keys come in synchronous and asynchronous forms,
 * and each pair shares a private builder, so both forms send the same SQL and parameter names.
 * Writes go through a single upsert that makes writers of the same key wait for each other, using
 * an application lock held for the length of the upsert's transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

// The namespace ~.Settings would hide the entity, so the name is bound to it here.
using Settings = Dorvatix.CMS.AiAssistant.Data.Entities.Settings;

internal class SettingRepository(IDbExecutor dbExecutor)
    : Repository<Settings>(dbExecutor), ISettingRepository
{
    /// <summary>
    /// Ten seconds. sp_getapplock waits this long for the key lock before the upsert fails with an
    /// error.
    /// </summary>
    private const int LockTimeoutMilliseconds = 10000;

    public override string TableName => "tblDorvatixAiToolsSettings";

    public Task<List<Settings>> GetManyAsync(params string[] keys)
    {
        var (query, parameters) = BuildGetManyQuery(keys);
        return GetManyAsync(query, parameters);
    }

    public List<Settings> GetMany(params string[] keys)
    {
        var (query, parameters) = BuildGetManyQuery(keys);
        return GetMany(query, parameters);
    }

    /// <summary>
    /// Builds an IN filter on the Key column through BuildSqlWhereIn and returns the WHERE clause
    /// with its parameters for the inherited GetMany methods.
    /// </summary>
    public (string, Dictionary<string, object?>) BuildGetManyQuery(params string[] keys)
    {
        // With no keys, no WHERE clause and no parameters are returned.
        if (keys.Length == 0)
        {
            return (string.Empty, []);
        }

        var sqlBuilder = BuildSqlWhereIn("[Key]", [.. keys], out var paramDictionary);
        return ($"WHERE {sqlBuilder}", paramDictionary);

    }

    public Task<Settings?> GetAsync(string key)
    {
        var sql = BuildGetQuery(key);
        return ProjectOneAsync<Settings>(sql, BuildGetParameters(key));
    }

    public Settings? Get(string key)
    {
        var sql = BuildGetQuery(key);
        return ProjectOne<Settings>(sql, BuildGetParameters(key));
    }

    /// <summary>
    /// Updates the row for setting.Key, or inserts one if no row exists, inside one transaction.
    /// The exclusive lock is owned by the transaction and is released at COMMIT or rollback. Two
    /// callers saving the same new key therefore cannot both update zero rows and both insert.
    /// XACT_ABORT rolls the whole transaction back on any error, including the THROW raised when
    /// the lock result is negative.
    /// </summary>
    public Task UpsertAsync(Settings setting, CancellationToken cancellationToken = default)
    {
        // The lock resource is the table name, a colon and the key, cut to 255 characters to fit
        // the declared nvarchar. Long keys that agree in their first characters therefore share
        // one lock.
        var insertSql = $"""
                SET XACT_ABORT ON;
                BEGIN TRANSACTION;

                DECLARE @Resource nvarchar(255) = LEFT(N'{TableName}:' + @{nameof(Settings.Key)}, 255);
                DECLARE @LockResult int;
                EXEC @LockResult = sp_getapplock
                    @Resource = @Resource,
                    @LockMode = 'Exclusive',
                    @LockOwner = 'Transaction',
                    @LockTimeout = {LockTimeoutMilliseconds};

                IF @LockResult < 0
                    THROW 50000, 'Could not lock the setting key for saving.', 1;

                UPDATE {TableName}
                SET [{nameof(Settings.Boolean)}] = @{nameof(Settings.Boolean)},
                    [{nameof(Settings.Integer)}] = @{nameof(Settings.Integer)},
                    [{nameof(Settings.Decimal)}] = @{nameof(Settings.Decimal)},
                    [{nameof(Settings.String)}] = @{nameof(Settings.String)}
                WHERE [{nameof(Settings.Key)}] = @{nameof(Settings.Key)};

                IF @@ROWCOUNT = 0
                    INSERT INTO {TableName} (
                        [{nameof(Settings.Key)}],
                        [{nameof(Settings.Boolean)}],
                        [{nameof(Settings.Integer)}],
                        [{nameof(Settings.Decimal)}],
                        [{nameof(Settings.String)}])
                    VALUES (
                        @{nameof(Settings.Key)},
                        @{nameof(Settings.Boolean)},
                        @{nameof(Settings.Integer)},
                        @{nameof(Settings.Decimal)},
                        @{nameof(Settings.String)});

                COMMIT TRANSACTION;
                """;

        // Dictionary keys match the @ placeholders in the SQL above, and all four value columns
        // are written on every upsert, not only the ones the caller changed.
        var insertParams = new Dictionary<string, object?>
        {
            { nameof(Settings.Key), setting.Key },
            { nameof(Settings.Boolean), setting.Boolean },
            { nameof(Settings.Integer), setting.Integer },
            { nameof(Settings.Decimal), setting.Decimal },
            { nameof(Settings.String), setting.String }
        };

        return DbExecutor.ExecuteNonQueryAsync(insertSql, CommandType.Text, BuildDbParameters(insertParams), cancellationToken);
    }

    #region Private methods
    /// <summary>
    /// TOP 1 makes Get return at most one row even if a key is stored more than once.
    /// </summary>
    private string BuildGetQuery(string key)
    {
        var sqlBuilder = new StringBuilder("SELECT TOP 1 s.* ");
        sqlBuilder.AppendLine($"FROM tblDorvatixAiToolsSettings s ");
        sqlBuilder.AppendLine($"WHERE s.[{nameof(Settings.Key)}] = @{nameof(Settings.Key)}");
        return sqlBuilder.ToString();
    }

    private static Dictionary<string, object?> BuildGetParameters(string key)
    {
        return new Dictionary<string, object?>
        {
            { nameof(Settings.Key), key }
        };
    }
    #endregion
}
