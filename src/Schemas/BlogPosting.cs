/*
 * Article subtype that SchemaSerializer builds when @type names BlogPosting.
 */
#nullable enable

namespace Dorvatix.CMS.AiAssistant.Schemas
{
    public class BlogPosting : Article, IBlogPosting
    {
    }
}
