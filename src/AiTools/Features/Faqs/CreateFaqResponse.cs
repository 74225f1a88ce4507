/*
 * Create returns the whole FAQ list as view models, not only the new FAQ.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class CreateFaqResponse : ListResponse<FaqViewModel>
{
}
