/*
 * Maps a language code to a selector: null or empty picks the master language, and any other code
 * builds a fallback selector for that language.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.ContentLoaders;

public class LanguageSelectorResolver
{
    public LanguageSelector GetLanguageSelector(string language)
    {
        return string.IsNullOrEmpty(language)
            ? LanguageSelector.MasterLanguage()
            : LanguageSelector.Fallback(language, true);
    }
}
