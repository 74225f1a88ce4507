/*
 * Exposes three GET endpoints that bind their filters from the query string, pass them with the
 * request's cancellation token to IAssessmentRuleResultService, and turn the result into an HTTP
 * response with ToActionResult. The list and affected-pages endpoints return the service's
 * response object as it is. The summary endpoint receives a bare summary model and wraps it in a
 * response before returning it.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.RuleResults;

public class AssessmentRuleResultController : AiToolsApiControllerBase
{
    private readonly IAssessmentRuleResultService _service;

    public AssessmentRuleResultController(IAssessmentRuleResultService service)
    {
        _service = service;
    }

    [HttpGet]
    public async Task<ActionResult<ListAssessmentRuleResultsResponse>> List(
        [FromQuery] ListAssessmentRuleResultsRequest request,
        CancellationToken cancellationToken)
    {
        // The request's cancellation token is passed on, so the service can stop when the client
        // aborts.
        var response = await _service.ListAsync(request, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpGet]
    public async Task<ActionResult<GetAssessmentRuleResultSummaryResponse>> Summary(
        [FromQuery] GetAssessmentRuleResultSummaryRequest request,
        CancellationToken cancellationToken)
    {
        var response = await _service.GetSummaryAsync(request, cancellationToken);
        // GetSummaryAsync returns the model itself, so it is placed in Data to give the same
        // response shape as the other endpoints.
        return new GetAssessmentRuleResultSummaryResponse { Data = response }.ToActionResult(this);
    }

    [HttpGet]
    public async Task<ActionResult<ListAssessmentRuleAffectedPagesResponse>> AffectedPages(
        [FromQuery] ListAssessmentRuleAffectedPagesRequest request,
        CancellationToken cancellationToken)
    {
        var response = await _service.ListAffectedPagesAsync(request, cancellationToken);
        return response.ToActionResult(this);
    }
}
