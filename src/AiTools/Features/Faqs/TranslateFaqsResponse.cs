/*
 * Translation returns the full list of FAQ view models.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class TranslateFaqsResponse : ListResponse<FaqViewModel>
{
}
