/*
 * Exposes two GET endpoints for a page's keyword statistics: a list, and a single lookup. Both
 * bind their input from the query string and apply AiToolsValidateInput. They pass the input to
 * IKeywordStatisticService and convert its result with ToActionResult. Neither forwards the
 * request's cancellation token; both pass default.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Keyword;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public class KeywordStatisticController : AiApiControllerBase
{
    private readonly IKeywordStatisticService _service;

    public KeywordStatisticController(IKeywordStatisticService service)
    {
        _service = service;
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<ListKeywordStatisticByPageResponse>> ListByPage([FromQuery] ListKeywordStatisticByPageInput input)
    {
        var result = await _service.ListKeywordStatisticByPageAsync(input, default);

        return result.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetKeywordStatisticByPageResponse>> Get([FromQuery] GetKeywordStatisticByPageInput input)
    {
        var result = await _service.GetKeywordStatisticByPageAsync(input, default);

        return result.ToActionResult(this);
    }
}
