/*
 * Deletion handling and restore both return the full FAQ list as view models.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class HandleFaqDeletionResponse : ListResponse<FaqViewModel>
{
}

public class RestoreFaqResponse : ListResponse<FaqViewModel>
{
}
