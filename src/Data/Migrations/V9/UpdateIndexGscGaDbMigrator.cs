/*
 * Version 9 upgrade step. Install and Uninstall each run the embedded SQL script named from this
 * class's namespace, for example
 * Dorvatix.CMS.AiAssistant.Data.Migrations.V9.UpdateIndexGscGa_Install.sql, inside the caller's
 * transaction.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Migrations.V9;

internal class UpdateIndexGscGaDbMigrator(IDbExecutor dbExecutor) : IDbMigrator
{
    private readonly IDbExecutor _dbExecutor = dbExecutor;

    public int Version => 9;

    public bool Install(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.UpdateIndexGscGa_Install.sql", transaction);

    public bool Uninstall(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.UpdateIndexGscGa_Uninstall.sql", transaction);
}
