/*
 * Lock returns only the affected FAQ, as one view model.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class LockFaqResponse : ResultDataResponse<FaqViewModel>
{
}
