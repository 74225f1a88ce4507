/*
 * Declares one cancellable call that lists assessment sites from a request object.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Sites;

public interface IAssessmentSiteService
{
    Task<ListAssessmentSiteResponse> ListAsync(ListAssessmentSitesRequest request, CancellationToken cancellationToken = default);
}
