/*
 * Version 8 upgrade step. Install runs the AddGscGa_Install.sql resource and Uninstall runs the
 * AddGscGa_Uninstall.sql resource, each prefixed by this class's namespace and run within the
 * given transaction.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Migrations.V8;

internal class AddGscGaDbMigrator(IDbExecutor dbExecutor) : IDbMigrator
{
    private readonly IDbExecutor _dbExecutor = dbExecutor;

    public int Version => 8;

    public bool Install(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddGscGa_Install.sql", transaction);

    public bool Uninstall(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddGscGa_Uninstall.sql", transaction);
}
