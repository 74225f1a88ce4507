/*
 * Create returns the whole FAQ list as view models, not only the new FAQ.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class CreateFaqResponse : ListResponse<FaqViewModel>
{
}
