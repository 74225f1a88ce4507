/*
 * Version 12 upgrade step. Install and Uninstall run the AddAssessmentScanner scripts embedded
 * under this class's namespace, inside the caller's transaction, and return the executor's result.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Migrations.V12;

internal class AddAssessmentScannerDbMigrator(IDbExecutor dbExecutor) : IDbMigrator
{
    private readonly IDbExecutor _dbExecutor = dbExecutor;

    public int Version => 12;

    public bool Install(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddAssessmentScanner_Install.sql", transaction);

    public bool Uninstall(DbTransaction transaction) =>
        _dbExecutor.ExecuteEmbeddedScript(GetType().Assembly, $"{GetType().Namespace}.AddAssessmentScanner_Uninstall.sql", transaction);
}
