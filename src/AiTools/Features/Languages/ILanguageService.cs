/*
 * Loads the language list asynchronously and takes no inputs or cancellation token.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Languages;

public interface ILanguageService
{
    Task<GetLanguagesResponse> GetAllAsync();
}
