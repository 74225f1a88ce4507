/*
 * A list of merged FAQ view models returned by the whole-list suggestion endpoint.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class SuggestFaqsResponse : ListResponse<FaqViewModel>
{
}
