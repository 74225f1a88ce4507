/*
 * Exposes the assessment page list, a single page's details and page-record deletion as API
 * actions. Each action passes its bound request to the page service and turns the result into an
 * HTTP response.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public class AssessmentPageController : AiToolsApiControllerBase
{
    private readonly IAssessmentPageService _service;

    public AssessmentPageController(IAssessmentPageService service)
    {
        _service = service;
    }

    [HttpGet]
    public async Task<ActionResult<ListAssessmentPagesResponse>> List([FromQuery] ListAssessmentPagesRequest request, CancellationToken cancellationToken)
    {
        return (await _service.ListAsync(request, cancellationToken)).ToActionResult(this);
    }

    [HttpGet]
    public async Task<ActionResult<AssessmentPageDetailsModel>> Detail([FromQuery] GetAssessmentPageDetailsRequest request, CancellationToken cancellationToken)
    {
        // When the service returns null for the requested page, the action answers 404 instead of
        // returning an empty payload.
        AssessmentPageDetailsModel? details = await _service.GetDetailsAsync(request, cancellationToken);
        if (details == null)
        {
            return NotFound();
        }

        return new GetAssessmentPageDetailsResponse { Data = details }.ToActionResult(this);
    }

    /// <summary>
    /// The guid route constraint means a non-guid segment never reaches this action.
    /// </summary>
    [HttpDelete("{issuePageId:guid}")]
    public async Task<IActionResult> Delete(Guid issuePageId, [FromQuery] DeleteAssessmentPageRequest request, CancellationToken cancellationToken)
    {
        // A true result from the service means a record was removed and gives 204; false gives
        // 404.
        return await _service.DeleteAsync(issuePageId, request, cancellationToken)
            ? NoContent()
            : NotFound();
    }
}
