/*
 * Version 2 upgrade step. Each method resolves the AddMetadataSupport script embedded under this
 * class's namespace and runs it within the supplied transaction, returning the executor's result.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Migrations.V2;

internal class AddMetadataSupportDbMigrator(IDbExecutor dbExecutor) : IDbMigrator
{
    private readonly IDbExecutor _dbExecutor = dbExecutor;

    public int Version => 2;

    public bool Install(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddMetadataSupport_Install.sql", transaction);

    public bool Uninstall(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddMetadataSupport_Uninstall.sql", transaction);
}
