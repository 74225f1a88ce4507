/*
 * A creative work parsed from an Article-like JSON-LD node.
 */
namespace Dorvatix.CMS.AiAssistant.Schemas;

public interface IArticle : ICreativeWork
{
}
