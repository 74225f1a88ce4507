/*
 * Loads the common draft of a content item in a given language. A language code is first turned
 * into a selector, the version repository finds the common draft version for that selector's
 * branch, and the content loader then fetches it. Null comes back when no such version exists or
 * the loader cannot get it.
 */
using EPiServer;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.ContentLoaders;

internal class CommonDraftContentResolver : ICommonDraftContentResolver
{
    private readonly IContentLoader _contentLoader;
    private readonly IContentVersionRepository _contentVersionRepository;
    private readonly LanguageSelectorResolver _languageSelectorResolver;

    public CommonDraftContentResolver(IContentLoader contentLoader,
                                      IContentVersionRepository contentVersionRepository,
                                      LanguageSelectorResolver languageSelectorResolver)
    {
        _contentLoader = contentLoader;
        _contentVersionRepository = contentVersionRepository;
        _languageSelectorResolver = languageSelectorResolver;
    }

    /// <summary>
    /// A null or empty language means the master language, as LanguageSelectorResolver maps it.
    /// </summary>
    public IContent GetCommonDraftContent(ContentReference contentReference, string language)
    {
        var languageSelector = _languageSelectorResolver.GetLanguageSelector(language);
        return GetCommonDraftContent(contentReference, languageSelector);
    }

    public IContent GetCommonDraftContent(ContentReference contentReference, LanguageSelector languageSelector)
    {
        // This lookup takes only the branch name from the selector.
        var commonDraftVersion = _contentVersionRepository.LoadCommonDraft(contentReference, languageSelector.LanguageBranch);

        // TryGet gets the whole selector, not just the branch, and a false result falls through to
        // null just like a missing draft.
        if (commonDraftVersion is not null && _contentLoader.TryGet(commonDraftVersion.ContentLink, languageSelector, out IContent commonDraft))
        {
            return commonDraft;
        }

        return null;
    }
}
