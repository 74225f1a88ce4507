/*
 * Serves two GET endpoints: a statistics summary for a page, and a lookup of a page by its content
 * ID and language. Each binds the query string into an input, awaits the IPageStatisticService
 * call with the request's cancellation token and returns the result through ToActionResult(this).
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Page;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public class PageStatisticController(IPageStatisticService service) : AiApiControllerBase
{
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageStatisticResponse>> PageSummary([FromQuery] GetPageStatisticInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetPageStatisticAsync(input, cancellationToken)).ToActionResult(this);
    }

    /// <summary>
    /// Its input relies only on [Required] for ContentId and Language and has no Validate method.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageByContentIdResponse>> GetPage([FromQuery] GetPageByContentIdInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetPageByContentIdAsync(input, cancellationToken)).ToActionResult(this);
    }
}
