/*
 * Update returns only the changed FAQ, as one view model.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class UpdateFaqResponse : ResultDataResponse<FaqViewModel>
{
}
