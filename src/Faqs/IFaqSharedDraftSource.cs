using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

/// <summary>
/// Returns the shared FAQ draft content for a content reference.
/// </summary>
internal interface IFaqSharedDraftSource
{
    IContent GetDraft(ContentReference link);
}
