/*
 * Declares cancellable listing, details and deletion for assessment pages. Deletion is keyed by an
 * issue page id plus a request object and reports its outcome as a bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public interface IAssessmentPageService
{
    Task<ListAssessmentPagesResponse> ListAsync(ListAssessmentPagesRequest request, CancellationToken cancellationToken = default);
    Task<bool> DeleteAsync(Guid issuePageId, DeleteAssessmentPageRequest request, CancellationToken cancellationToken = default);
    Task<AssessmentPageDetailsModel> GetDetailsAsync(GetAssessmentPageDetailsRequest request, CancellationToken cancellationToken = default);
}
