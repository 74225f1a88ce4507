/*
 * A list of merged FAQ view models returned by the whole-list suggestion endpoint.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class SuggestFaqsResponse : ListResponse<FaqViewModel>
{
}
