/*
 * Assembles PageSeoData from an assessment context. It reads the already decoded title, meta
 * description and Open Graph values, turning blank ones into null and trimming the rest. The image
 * is the first non-blank og:image, and the public URL comes from OptimizelyUrlHelper resolved
 * through the service locator. The two public static helpers decode entities themselves, for
 * callers that work on raw nodes.
 */
using System.Linq;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using HtmlAgilityPack;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo;

internal class PageSeoDataRetriever : IPageSeoDataRetriever
{
    public PageSeoData Get(IPageAssessmentContext context, ContentReference contentReference, string language)
    {
        var urlHelper = ServiceLocator.Current.GetInstance<OptimizelyUrlHelper>();
        
        return new PageSeoData
        {
            Seo = new SeoMetadata
            {
                Title = NormalizeDecoded(context.Title),
                Description = NormalizeDecoded(context.MetaDescription)
            },
            OpenGraph = new OpenGraphMetadata
            {
                Title = NormalizeDecoded(context.OpenGraphTitle),
                Description = NormalizeDecoded(context.OpenGraphDescription),
                ImageUrl = GetSeoPreviewImage(context)
            },
            PublicUrl = urlHelper.GetPublicUrl(contentReference, language, null)
        };
    }
    
    /// <summary>
    /// A null node or a missing or blank content attribute yields null.
    /// </summary>
    public static string GetMetaContent(HtmlNode node)
        => Normalize(node?.GetAttributeValue("content", null));

    public static string Normalize(string value)
        => string.IsNullOrWhiteSpace(value) ? null : HtmlEntity.DeEntitize(value).Trim();

    /// <summary>
    /// Context images are already decoded and blank-filtered during extraction, so this takes the
    /// first one trimmed, or null when the page has no og:image.
    /// </summary>
    private static string GetSeoPreviewImage(IPageAssessmentContext context)
    {
        // Use the first non-empty og:image
        return context.OpenGraphImages
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(NormalizeDecoded)
            .FirstOrDefault();
    }

    private static string NormalizeDecoded(string value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
