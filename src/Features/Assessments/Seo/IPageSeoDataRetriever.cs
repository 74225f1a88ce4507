/*
 * Synchronously gets PageSeoData for a content reference and language within a page assessment
 * context.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo;

using EPiServer.Core;

public interface IPageSeoDataRetriever
{
    PageSeoData Get(IPageAssessmentContext context, ContentReference contentReference, string language);
}
