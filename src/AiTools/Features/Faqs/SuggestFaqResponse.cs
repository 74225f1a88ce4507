/*
 * A single FAQ view model, in Data, returned for a one-FAQ suggestion.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class SuggestFaqResponse : ResultDataResponse<FaqViewModel>
{
}
