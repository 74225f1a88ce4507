/*
 * An article parsed from a NewsArticle JSON-LD node.
 */
namespace Dorvatix.CMS.AiAssistant.Schemas;

public interface INewsArticle : IArticle
{
}
