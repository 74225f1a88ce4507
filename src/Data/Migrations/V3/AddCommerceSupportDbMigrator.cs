/*
 * Version 3 upgrade step. Install and Uninstall execute the AddCommerceSupport install or
 * uninstall script embedded under this class's namespace, inside the caller's transaction.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Migrations.V3;

internal class AddCommerceSupportDbMigrator(IDbExecutor dbExecutor) : IDbMigrator
{
    private readonly IDbExecutor _dbExecutor = dbExecutor;

    public int Version => 3;

    public bool Install(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddCommerceSupport_Install.sql", transaction);

    public bool Uninstall(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddCommerceSupport_Uninstall.sql", transaction);
}
