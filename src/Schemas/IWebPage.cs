/*
 * A creative work parsed from a WebPage JSON-LD node or one of its subtypes.
 */
namespace Dorvatix.CMS.AiAssistant.Schemas;

public interface IWebPage : ICreativeWork
{
}
