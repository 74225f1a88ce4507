/*
 * Declares what a FAQ list converter provides: a priority, the list and item types it handles,
 * conversion between generic FaqModel items and that list object, and flags saying whether the
 * question or the answer is rich text.
 */
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

namespace Dorvatix.CMS.AiAssistant.Faqs;

/// <summary>
/// Converts between generic FAQ models and project-specific FAQ list implementations.
/// </summary>
public interface IFaqModelConverter
{
    int Priority { get; }

    System.Type FaqListType { get; }

    System.Type FaqType { get; }

    object ConvertFromModels(
        IContentRepository contentRepository,
        ContentReference parentContentLink,
        IEnumerable<FaqModel> models);

    FaqModel ConvertToModel(IFaq faq);

    bool IsXhtmlStringQuestion { get; }

    bool IsXhtmlStringAnswer { get; }

    /// <summary>
    /// The default body returns false for every input, so only an implementer with its own body can
    /// report an applied model.
    /// </summary>
    public bool TryApplyModel(IFaq existingFaq, FaqModel model)
    {
        return false;
    }
}
