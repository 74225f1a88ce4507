/*
 * Root of the schema node interfaces: a parsed JSON-LD node of any type. (The schema.org client
 * package these names come from is not served here, so the project declares the few it uses.)
 */
namespace Dorvatix.CMS.AiAssistant.Schemas;

public interface IThing
{
}
