/*
 * Version 6 upgrade step. Install and Uninstall execute the AddTargetContentId install or
 * uninstall script embedded under this class's namespace, inside the supplied transaction, and
 * return the executor's result.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Migrations.V6;

internal class AddTargetContentIdDbMigrator(IDbExecutor dbExecutor) : IDbMigrator
{
    private readonly IDbExecutor _dbExecutor = dbExecutor;

    public int Version => 6;

    public bool Install(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddTargetContentId_Install.sql", transaction);

    public bool Uninstall(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddTargetContentId_Uninstall.sql", transaction);
}
