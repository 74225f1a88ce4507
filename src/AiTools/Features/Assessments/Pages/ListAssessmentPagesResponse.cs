/*
 * Types the shared paged-list response to rows of the assessment page list.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public class ListAssessmentPagesResponse : PagedListResponse<AssessmentPageModel>
{
}
