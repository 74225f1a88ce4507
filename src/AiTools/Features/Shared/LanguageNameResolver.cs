/*
 * Maps a language id to a display name, preferring the CMS language branch name and falling back
 * to the culture's English name; a null id gives null.
 */
using Dorvatix.CMS.AiAssistant.Helpers;
using EPiServer.DataAbstraction;
using System.Collections.Generic;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

internal class LanguageNameResolver
{
    private readonly ILanguageBranchRepository _languageBranchRepository;

    private List<LanguageBranch> _languageBranches;
    /// <summary>
    /// Loaded once per instance on first use and reused after that.
    /// </summary>
    private List<LanguageBranch> LanguageBranches => _languageBranches ??= _languageBranchRepository.ListAll().ToList();

    public LanguageNameResolver(ILanguageBranchRepository languageBranchRepository)
    {
        _languageBranchRepository = languageBranchRepository;
    }

    public string Resolve(string languageId)
    {
        if (languageId == null)
        {
            return null;
        }

        // LanguageID is compared with ordinal, case-sensitive string equality before the culture
        // fallback is tried.
        return LanguageBranches.FirstOrDefault(x => x.LanguageID == languageId)?.Name
            ?? CultureHelpers.GetCultureInfo(languageId).EnglishName;
    }
}
