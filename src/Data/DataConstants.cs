/*
 * Holds a shared constant naming a database stored procedure.
 */
namespace Dorvatix.CMS.AiAssistant.Data;

internal class DataConstants
{
    internal const string GetVersionStoredProcedureName = "[dbo].spDorvatixAiToolsVersionGet";
}
