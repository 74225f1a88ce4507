/*
 * Update returns only the changed FAQ, as one view model.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class UpdateFaqResponse : ResultDataResponse<FaqViewModel>
{
}
