/*
 * Exposes site profile endpoints that pass input to the site profile service: a list per category
 * read from the query, and a main-language pair where GET reads and PUT updates a site's main
 * language for a category. The two MainLanguage actions share a name and are told apart by HTTP
 * verb.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles
{
    public class SiteProfileController : AiToolsApiControllerBase
    {
        private readonly ISiteProfileService _service;

        public SiteProfileController(ISiteProfileService service)
        {
            _service = service;
        }

        [HttpGet]
        public async Task<ActionResult<ListSiteProfileResponse>> List([FromQuery] ListSiteProfilesInput input)
            => (await _service.ListAsync(input)).ToActionResult(this);

        [HttpGet]
        public async Task<ActionResult<GetMainLanguageResponse>> MainLanguage([FromQuery] GetMainLanguageInput input)
            => (await _service.GetMainLanguageAsync(input)).ToActionResult(this);

        [HttpPut]
        public async Task<ActionResult<UpdateMainLanguageResponse>> MainLanguage([FromBody] UpdateMainLanguageInput input)
            => (await _service.UpdateMainLanguageAsync(input)).ToActionResult(this);
    }
}
