/*
 * Translation returns the full list of FAQ view models.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class TranslateFaqsResponse : ListResponse<FaqViewModel>
{
}
