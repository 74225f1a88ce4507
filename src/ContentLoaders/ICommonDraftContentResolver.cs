/*
 * Public contract that returns the common draft of content, chosen by language string or
 * LanguageSelector.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.ContentLoaders;

public interface ICommonDraftContentResolver
{
    IContent GetCommonDraftContent(ContentReference contentReference, string language);
    IContent GetCommonDraftContent(ContentReference contentReference, LanguageSelector languageSelector);
}
