/*
 * Version 10 upgrade step. Each method runs the matching SupportGoogleAds script embedded under
 * this class's namespace, within the caller's transaction, and returns the executor's result.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Migrations.V10;

internal class SupportGoogleAdsDbMigrator(IDbExecutor dbExecutor) : IDbMigrator
{
    private readonly IDbExecutor _dbExecutor = dbExecutor;

    public int Version => 10;

    public bool Install(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.SupportGoogleAds_Install.sql", transaction);

    public bool Uninstall(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.SupportGoogleAds_Uninstall.sql", transaction);
}
