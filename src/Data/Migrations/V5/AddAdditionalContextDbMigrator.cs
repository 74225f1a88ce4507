/*
 * Version 5 upgrade step. Each method runs the matching AddAdditionalContext script embedded under
 * this class's namespace, within the caller's transaction, and returns the executor's result.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Migrations.V5;

internal class AddAdditionalContextDbMigrator(IDbExecutor dbExecutor) : IDbMigrator
{
    private readonly IDbExecutor _dbExecutor = dbExecutor;

    public int Version => 5;

    public bool Install(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddAdditionalContext_Install.sql", transaction);

    public bool Uninstall(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddAdditionalContext_Uninstall.sql", transaction);
}
