/*
 * Internal contract with one synchronous, parameterless Migrate call.
 */
namespace Dorvatix.CMS.AiAssistant.Data;

internal interface IDbMigrationManager
{
    void Migrate();
}
