/*
 * Article subtype that SchemaSerializer builds when @type names NewsArticle.
 */
#nullable enable

namespace Dorvatix.CMS.AiAssistant.Schemas
{
    public class NewsArticle : Article, INewsArticle
    {
    }
}
