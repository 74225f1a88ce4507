/*
 * Exposes three thin endpoints that hand their input straight to the text generator service and
 * convert its response to an action result: status reads its input from the query string, while
 * generate and stop read a JSON body. Each returns the current job statuses for the requested
 * category.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.TextGenerators
{
    public class TextGeneratorController : AiToolsApiControllerBase
    {
        private readonly ITextGeneratorService _service;

        public TextGeneratorController(ITextGeneratorService service)
        {
            _service = service;
        }

        [HttpGet]
        public async Task<ActionResult<GetTextGeneratorStatusesResponse>> Status([FromQuery] GetTextGeneratorStatusesInput input)
            => (await _service.GetStatusesAsync(input)).ToActionResult(this);

        [HttpPost]
        public async Task<ActionResult<GenerateTextResponse>> Generate([FromBody] GenerateTextInput input)
           => (await _service.GenerateTextAsync(input)).ToActionResult(this);

        [HttpPut]
        public async Task<ActionResult<StopTextGeneratorResponse>> Stop([FromBody] StopTextGeneratorInput input)
            => (await _service.StopTextGeneratorAsync(input)).ToActionResult(this);
    }
}
