/*
 * Version 11 upgrade step. Install and Uninstall execute the AddTargetKeywordPriority install or
 * uninstall script embedded under this class's namespace, using the transaction passed in, and
 * return the result.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Migrations.V11;

internal class AddTargetKeywordPriorityDbMigrator(IDbExecutor dbExecutor) : IDbMigrator
{
    private readonly IDbExecutor _dbExecutor = dbExecutor;

    public int Version => 11;

    public bool Install(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddTargetKeywordPriority_Install.sql", transaction);

    public bool Uninstall(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddTargetKeywordPriority_Uninstall.sql", transaction);
}
