/*
 * Exposes two endpoints over the generated-keyword service: a GET that binds
 * ListGeneratedKeywordsInput from the query string and a POST that binds GenerateKeywordsInput
 * from the request body. Each action only forwards its input and the request's cancellation token
 * to the service, then turns the returned response into an ActionResult through ToActionResult.
 */
using Microsoft.AspNetCore.Mvc;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.GeneratedKeywords;

public class GeneratedKeywordController : AiApiControllerBase
{
    private readonly IGeneratedKeywordService _service;
    public GeneratedKeywordController(IGeneratedKeywordService service)
    {
        _service = service;
    }

    [HttpGet]
    [ValidateInput]
    [HandleException]
    public async Task<ActionResult<ListGeneratedKeywordsResponse>> List(
        [FromQuery] ListGeneratedKeywordsInput input,
        CancellationToken cancellationToken)
    {
        var response = await _service.ListAsync(input, cancellationToken);

        return response.ToActionResult(this);
    }

    [HttpPost]
    [ValidateInput]
    [HandleException]
    public async Task<ActionResult<GenerateKeywordsResponse>> Generate([FromBody] GenerateKeywordsInput input, CancellationToken cancellationToken)
    {
        // Unlike List, Generate also hands the current HTTP request to the service.
        var response = await _service.GenerateAsync(HttpContext.Request, input, cancellationToken);

        return response.ToActionResult(this);
    }
}
