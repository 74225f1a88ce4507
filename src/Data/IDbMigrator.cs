/*
 * One migration step with a version number, installed or uninstalled in a caller's transaction.
 */
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data;

internal interface IDbMigrator
{
    int Version { get; }

    bool Install(DbTransaction transaction);

    bool Uninstall(DbTransaction transaction);
}
