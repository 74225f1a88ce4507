/*
 * Reorder returns the full FAQ list as view models.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class ReorderFaqResponse : ListResponse<FaqViewModel>
{
}
