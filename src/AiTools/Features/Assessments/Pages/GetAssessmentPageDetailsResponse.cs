/*
 * Wraps one page's details in the shared single-item response shape.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public class GetAssessmentPageDetailsResponse : ResultDataResponse<AssessmentPageDetailsModel>
{
}
