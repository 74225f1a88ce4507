/*
 * Init-only carrier for a page's public URL plus its SEO and Open Graph title, description and
 * image; nested objects default to empty instances.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo;

public class PageSeoData
{
    public string PublicUrl { get; init; }
    public SeoMetadata Seo { get; init; } = new();
    public OpenGraphMetadata OpenGraph { get; init; } = new();
}

public class SeoMetadata
{
    public string Title { get; init; }
    public string Description { get; init; }
}

public class OpenGraphMetadata
{
    public string Title { get; init; }
    public string Description { get; init; }
    public string ImageUrl { get; init; }
}
