/*
 * Stands in for the database by letting DispatchProxy route every IDbExecutor call into Invoke.
 * Invoke appends a line to Commands and answers according to the method's name or return type.
 * Tests set StoredVersion, Scalar and FailScript before acting and read Commands afterwards.
 * Transactions begun on the fake connection write COMMIT or ROLLBACK into the same list, so one
 * ordered log covers scripts, statements and transaction outcomes.
 */
using System.Data;
using System.Data.Common;
using System.Reflection;
using Dorvatix.CMS.AiAssistant.Data;

namespace Dorvatix.CMS.AiAssistant.Tests.Data;

/// <summary>
/// An IDbExecutor that records the SQL it is given instead of reaching SQL Server: queries return
/// an empty table, scalars and stored procedures the values set here, and an embedded script
/// succeeds when its resource exists (it is parsed as T-SQL on the way) and throws for FailScript.
/// </summary>
public class RecordingDb : DispatchProxy
{
    /// <summary>
    /// One entry per call, in call order: "EXEC name" for stored procedures, "SCRIPT resource" for
    /// scripts, and the first argument for every other call.
    /// </summary>
    public List<string> Commands { get; } = [];
    /// <summary>
    /// Returned from every stored procedure call, whatever the procedure's name.
    /// </summary>
    public int StoredVersion { get; set; }
    public object? Scalar { get; set; }
    public string? FailScript { get; set; }

    /// <summary>
    /// DispatchProxy.Create returns one object that is both the executor and this recorder. The
    /// cast exposes the test-facing properties.
    /// </summary>
    public static (IDbExecutor Executor, RecordingDb Recorder) Create()
    {
        var executor = Create<IDbExecutor, RecordingDb>();
        return (executor, (RecordingDb)(object)executor);
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        switch (method!.Name)
        {
            case nameof(IDbExecutor.CreateConnection):
                return new FakeConnection(this);
            case nameof(IDbExecutor.ExecuteStoredProcedure):
                Commands.Add("EXEC " + args![0]);
                return StoredVersion;
            case nameof(IDbExecutor.ExecuteEmbeddedScript):
                // The first argument is the assembly to read from and the second is the resource
                // name.
                var name = (string)args![1]!;
                Commands.Add("SCRIPT " + name);
                using (var stream = ((Assembly)args[0]!).GetManifestResourceStream(name))
                {
                    // A missing resource returns false after the command has already been
                    // recorded.
                    if (stream is null) return false;
                    // The script is parsed before the failure check, so even the failing script
                    // must be valid T-SQL.
                    TSqlSchema.Parse(new StreamReader(stream).ReadToEnd());
                }
                if (name == FailScript) throw new InvalidOperationException("script failed");
                return true;
        }

        // Any other method is taken to carry its SQL as the first argument. The reply depends only
        // on the return type, and an unlisted type throws NotSupportedException naming the method.
        Commands.Add((string)args![0]!);
        return method.ReturnType switch
        {
            var t when t == typeof(bool) => true,
            var t when t == typeof(DataTable) => new DataTable(),
            var t when t == typeof(Task<DataTable>) => Task.FromResult(new DataTable()),
            var t when t == typeof(Task<object>) => Task.FromResult(Scalar),
            var t when t == typeof(Task<int>) => Task.FromResult(0),
            _ => throw new NotSupportedException(method.Name)
        };
    }

    /// <summary>
    /// Reports itself open and ignores open, close and database changes. Transactions it begins log
    /// to the recorder. Creating a command throws, so code under test has to go through the
    /// executor.
    /// </summary>
    private sealed class FakeConnection(RecordingDb db) : DbConnection
    {
        [System.Diagnostics.CodeAnalysis.AllowNull] public override string ConnectionString { get; set; } = string.Empty;
        public override string Database => string.Empty;
        public override string DataSource => string.Empty;
        public override string ServerVersion => string.Empty;
        public override ConnectionState State => ConnectionState.Open;
        public override void ChangeDatabase(string databaseName) { }
        public override void Close() { }
        public override void Open() { }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new FakeTransaction(this, db);
        protected override DbCommand CreateDbCommand() => throw new NotSupportedException();
    }

    /// <summary>
    /// Commit and Rollback only log their outcome; nothing is undone.
    /// </summary>
    private sealed class FakeTransaction(DbConnection connection, RecordingDb db) : DbTransaction
    {
        public override IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;
        protected override DbConnection DbConnection => connection;
        public override void Commit() => db.Commands.Add("COMMIT");
        public override void Rollback() => db.Commands.Add("ROLLBACK");
    }
}
