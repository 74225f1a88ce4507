/*
 * Lists the CMS's enabled languages in the order the language branch repository keeps them.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Languages;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Languages;

internal class LanguageService(ILanguageBranchRepository languageBranchRepository) : ILanguageService
{
    public Task<GetLanguagesResponse> GetAllAsync()
        => Task.FromResult(new GetLanguagesResponse
        {
            Data = languageBranchRepository.ListEnabled()
                .Select(x => new LanguageModel { LanguageId = x.LanguageID, Name = x.Name })
                .ToList()
        });
}
