/*
 * The enabled CMS languages, each with its id and display name.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Languages;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Languages;

public class GetLanguagesResponse : ListResponse<LanguageModel>
{
}
