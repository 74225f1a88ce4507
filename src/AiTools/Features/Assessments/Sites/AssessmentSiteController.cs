/*
 * Exposes a GET endpoint that lists sites with their assessment scores. The query string binds to
 * the request, the work goes to IAssessmentSiteService, and the service result becomes the HTTP
 * response through ToActionResult.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Sites;

public class AssessmentSiteController : AiToolsApiControllerBase
{
	private IAssessmentSiteService _service;
	public AssessmentSiteController(IAssessmentSiteService service)
	{
		_service = service;
	}
	[HttpGet]
	public async Task<ActionResult<ListAssessmentSiteResponse>> List([FromQuery] ListAssessmentSitesRequest request, CancellationToken cancellationToken)
	{
		// The explicit cast adapts the value from ToActionResult to the declared ActionResult
		// return type.
		return (ActionResult<ListAssessmentSiteResponse>)(await _service.ListAsync(request, cancellationToken))
			.ToActionResult<AssessmentSiteModel>(this);
	}
}
