/*
 * Lock returns only the affected FAQ, as one view model.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class LockFaqResponse : ResultDataResponse<FaqViewModel>
{
}
