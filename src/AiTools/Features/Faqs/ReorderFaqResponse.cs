/*
 * Reorder returns the full FAQ list as view models.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class ReorderFaqResponse : ListResponse<FaqViewModel>
{
}
