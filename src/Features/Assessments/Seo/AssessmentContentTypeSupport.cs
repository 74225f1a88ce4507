/*
 * Decides whether assessments apply to a content item by loading it in the given language.
 * Ordinary CMS pages qualify, and so do items whose type chain contains EntryContentBase or
 * NodeContent. An item that cannot be loaded is rejected.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo;

internal static class AssessmentContentTypeSupport
{
    /// <summary>
    /// Whether assessments run for this content (CMS pages and Commerce entries/nodes only).
    /// </summary>
    public static bool IsSupportedContentType(IContentLoader contentLoader, ContentReference contentReference, string language)
    {
        if (!contentLoader.TryGet<IContent>(contentReference, new LanguageSelector(language), out var content) || content is null)
        {
            return false;
        }

        return IsCmsPage(content) || IsCommerceEntryOrNode(content);
    }

    private static bool IsCmsPage(IContent content)
        => content is PageData;

    private static bool IsCommerceEntryOrNode(IContent content)
    {
        // Matches base types by simple name only, walking upward; reaching CatalogContentBase
        // first ends the search with false.
        for (var type = content.GetType(); type is not null && type != typeof(object); type = type.BaseType)
        {
            if (type.Name == "EntryContentBase" || type.Name == "NodeContent")
            {
                return true;
            }

            if (type.Name == "CatalogContentBase")
            {
                return false;
            }
        }

        return false;
    }
}
