/*
 * Tests the add-on's schema migrations by resolving the IDbMigrator services from a container
 * built with AddAiAssistant and wired to a RecordingDb, then feeding the scripts they embed
 * through TSqlSchema. One test drives SqlDbMigrationManager from a stored version and checks the
 * recorded order of scripts, version bumps and transaction outcomes. Another replays every install
 * and then every uninstall in reverse, comparing schema snapshots. The third checks each
 * Repository<T> subclass's table against its entity's properties. Script reads back the resource
 * named by the last recorded command, so it must run straight after the migrator call it makes.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Dorvatix.CMS.AiAssistant.Tests.Data;

/// <summary>
/// The schema migration job: the twelve migrators AddAiAssistant registers, run by the migration
/// manager against a recording executor, and the T-SQL scripts they embed.
/// </summary>
public class MigrationTests
{
    /// <summary>
    /// The assembly that holds IDbExecutor. It is used both to open the embedded scripts and to
    /// scan for repository types.
    /// </summary>
    private static readonly Assembly AddOn = typeof(IDbExecutor).Assembly;

    /// <summary>
    /// Builds a container with an empty configuration for AddAiAssistant to read. The given
    /// executor is registered after AddAiAssistant, so it is the later IDbExecutor registration and
    /// the one injected into single-service constructor parameters.
    /// </summary>
    private static List<IDbMigrator> Migrators(IDbExecutor executor)
    {
        var services = new ServiceCollection().AddSingleton<Microsoft.Extensions.Configuration.IConfiguration>(new Microsoft.Extensions.Configuration.ConfigurationBuilder().Build());
        services.AddAiAssistant();
        services.AddScoped(_ => executor);
        // Sorting by Version makes list position meaningful. The uninstall test relies on
        // positions 0 to 11 holding versions 1 to 12.
        return [.. services.BuildServiceProvider().CreateScope().ServiceProvider.GetServices<IDbMigrator>().OrderBy(x => x.Version)];
    }

    /// <summary>
    /// Runs Install when kind is exactly "Install" and Uninstall for anything else. A false result
    /// means the recorder found no resource under the recorded name. The name is recovered by
    /// cutting the "SCRIPT " prefix the recorder adds, so "SCRIPT A.sql" gives "A.sql".
    /// </summary>
    private static string Script(IDbMigrator migrator, RecordingDb db, string kind)
    {
        var run = kind == "Install" ? migrator.Install(null!) : migrator.Uninstall(null!);
        Assert.True(run, $"{db.Commands.Last()} is not embedded");
        // After a true result the recorder has just opened this same resource, so the stream is
        // non-null here.
        using var stream = AddOn.GetManifestResourceStream(db.Commands.Last()["SCRIPT ".Length..])!;
        return new StreamReader(stream).ReadToEnd();
    }

    /// <summary>
    /// A stored version of 5 skips migrators 1 to 5. Versions 6 to 9 each record their script, an
    /// ALTER of the version procedure and a COMMIT. The V10 script then throws, which yields
    /// ROLLBACK and nothing for versions 11 and 12.
    /// </summary>
    [Fact]
    public void Migrate_installs_each_version_above_the_stored_one_in_order_and_stops_at_a_failing_script()
    {
        var (executor, db) = RecordingDb.Create();
        // The recorder returns this value from every stored procedure call, so the manager reads 5
        // as the current version.
        db.StoredVersion = 5;
        // The V10 script is still recorded and parsed before the recorder throws for it.
        db.FailScript = "Dorvatix.CMS.AiAssistant.Data.Migrations.V10.SupportGoogleAds_Install.sql";

        new SqlDbMigrationManager(executor, Migrators(executor)).Migrate();

        Assert.Equal(
        [
            "EXEC [dbo].spDorvatixAiToolsVersionGet",
            "SCRIPT Dorvatix.CMS.AiAssistant.Data.Migrations.V6.AddTargetContentId_Install.sql", "ALTER PROCEDURE [dbo].spDorvatixAiToolsVersionGet AS RETURN 6", "COMMIT",
            "SCRIPT Dorvatix.CMS.AiAssistant.Data.Migrations.V7.AddSeo_Install.sql", "ALTER PROCEDURE [dbo].spDorvatixAiToolsVersionGet AS RETURN 7", "COMMIT",
            "SCRIPT Dorvatix.CMS.AiAssistant.Data.Migrations.V8.AddGscGa_Install.sql", "ALTER PROCEDURE [dbo].spDorvatixAiToolsVersionGet AS RETURN 8", "COMMIT",
            "SCRIPT Dorvatix.CMS.AiAssistant.Data.Migrations.V9.UpdateIndexGscGa_Install.sql", "ALTER PROCEDURE [dbo].spDorvatixAiToolsVersionGet AS RETURN 9", "COMMIT",
            "SCRIPT Dorvatix.CMS.AiAssistant.Data.Migrations.V10.SupportGoogleAds_Install.sql", "ROLLBACK"
        ], db.Commands.Skip(1));
        // The first command is skipped in the comparison above and only has to mention the version
        // procedure.
        Assert.Contains("spDorvatixAiToolsVersionGet", db.Commands[0]);
    }

    [Fact]
    public void Each_uninstall_script_undoes_its_install_script()
    {
        var (executor, db) = RecordingDb.Create();
        var migrators = Migrators(executor);
        // Exactly twelve migrators numbered 1 to 12 with no gaps, so before[i] lines up with
        // migrators[i].
        Assert.Equal(Enumerable.Range(1, 12), migrators.Select(x => x.Version));

        var schema = new TSqlSchema();
        var before = new List<string[]>();
        foreach (var migrator in migrators)
        {
            // The snapshot is taken before each install, so before[i] is the state that
            // uninstalling migrator i must restore.
            before.Add([.. schema.Snapshot()]);
            schema.Apply(Script(migrator, db, "Install"));
        }

        Assert.Contains("procedure spDorvatixAiToolsSyncGscPages", schema.Objects);
        Assert.Contains("procedure spDorvatixAiToolsSyncKeywords", schema.Objects);
        Assert.Contains("type SiteUrlListType", schema.Objects);
        Assert.Contains("type SiteKeywordListType", schema.Objects);
        // No script leaves the version procedure among the tracked objects.
        Assert.DoesNotContain(schema.Objects, x => x.Contains("spDorvatixAiToolsVersionGet"));

        // Uninstalls run newest first. For example, undoing version 12 must give back before[11],
        // and undoing version 1 must give back the empty schema.
        for (var i = migrators.Count - 1; i >= 0; i--)
        {
            schema.Apply(Script(migrators[i], db, "Uninstall"));
            Assert.Equal(before[i], schema.Snapshot());
        }
    }

    /// <summary>
    /// The single SQL type accepted for each CLR property type. A property type missing from this
    /// map makes the lookup below throw, which fails the test.
    /// </summary>
    private static readonly Dictionary<Type, SqlDataTypeOption> SqlTypes = new()
    {
        [typeof(Guid)] = SqlDataTypeOption.UniqueIdentifier,
        [typeof(int)] = SqlDataTypeOption.Int,
        [typeof(long)] = SqlDataTypeOption.BigInt,
        [typeof(byte)] = SqlDataTypeOption.TinyInt,
        [typeof(double)] = SqlDataTypeOption.Float,
        [typeof(decimal)] = SqlDataTypeOption.Decimal,
        [typeof(bool)] = SqlDataTypeOption.Bit,
        [typeof(DateTime)] = SqlDataTypeOption.DateTime2,
        [typeof(DateTimeOffset)] = SqlDataTypeOption.DateTimeOffset,
        [typeof(string)] = SqlDataTypeOption.NVarChar,
        [typeof(byte[])] = SqlDataTypeOption.VarBinary,
    };

    /// <summary>
    /// MapToObject and the inserts set and read values with no conversion, so every repository's
    /// table must hold a column of the exact SQL type for each mapped property of its entity.
    /// </summary>
    [Fact]
    public void Every_repository_table_holds_its_entity_columns_with_matching_types()
    {
        var (executor, db) = RecordingDb.Create();
        var schema = new TSqlSchema();
        Migrators(executor).ForEach(m => schema.Apply(Script(m, db, "Install")));

        // Only non-abstract types whose direct base type is a closed Repository<> are found.
        // Deeper subclasses are not picked up.
        var repositories = AddOn.GetTypes()
            .Where(t => !t.IsAbstract && t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(Repository<>))
            .ToList();
        // The lower bound makes the test fail if the scan finds too few repositories rather than
        // passing on an empty list.
        Assert.True(repositories.Count >= 23, repositories.Count.ToString());

        foreach (var repository in repositories)
        {
            var entity = repository.BaseType!.GetGenericArguments()[0];
            // TableName is read from an instance made without running a constructor, so no
            // executor is needed. This works only while the property does not depend on state a
            // constructor sets.
            var tableName = (string)repository.GetProperty(nameof(Repository<BaseEntity>.TableName))!
                .GetValue(System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(repository))!;
            // The repository's table name must match the static TableName field on its entity.
            Assert.Equal(entity.GetField("TableName")!.GetValue(null), tableName);
            Assert.True(schema.Tables.TryGetValue(tableName, out var columns), $"{repository.Name}: no table {tableName}");

            // Every public property without NotMapped must appear as a column.
            foreach (var property in entity.GetProperties().Where(p => p.GetCustomAttribute<NotMappedAttribute>() == null))
            {
                Assert.True(columns!.TryGetValue(property.Name, out var column), $"{tableName}.{property.Name} is missing");
                // Nullable<T> is unwrapped so that int? is looked up as int and needs an Int
                // column.
                var clr = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                Assert.True(SqlTypes[clr] == column.Type, $"{tableName}.{property.Name}: {column.Type} for {property.PropertyType.Name}");
                // Nullability is checked only for value types. An int? property needs a NULL
                // column and an int property a NOT NULL one, while string and byte[] properties
                // may use either.
                if (clr.IsValueType)
                {
                    Assert.True(column.Nullable == (clr != property.PropertyType), $"{tableName}.{property.Name} nullability");
                }
            }
        }
    }
}
