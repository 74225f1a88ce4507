/*
 * An article parsed from a BlogPosting JSON-LD node.
 */
namespace Dorvatix.CMS.AiAssistant.Schemas;

public interface IBlogPosting : IArticle
{
}
