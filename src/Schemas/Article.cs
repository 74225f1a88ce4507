/*
 * Article node built for Article, TechArticle and Report, and the base of posts.
 */
#nullable enable

namespace Dorvatix.CMS.AiAssistant.Schemas
{
    public class Article : CreativeWork, IArticle
    {
    }
}
