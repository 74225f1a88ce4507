/*
 * Exposes two GET endpoints. Each binds its input from the query string, passes it to the site
 * definition service, and converts the response with ToActionResult.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;

public class SiteDefinitionController : AiToolsApiControllerBase
{
	private readonly ISiteDefinitionService _service;

	public SiteDefinitionController(ISiteDefinitionService service)
	{
		_service = service;
	}

	/// <summary>
	/// Input selects the profile category.
	/// </summary>
	[HttpGet]
	public async Task<ActionResult<ListSiteDefinitionsResponse>> GetAll([FromQuery] GetSiteDefinitionInput input)
		=> (await _service.GetAllAsync(input)).ToActionResult(this);

	/// <summary>
	/// Input chooses whether external sites are included.
	/// </summary>
	[HttpGet]
	public async Task<ActionResult<ListSiteDefinitionsResponse>> ListAll([FromQuery] ListAllSiteDefinitionsInput input)
		=> (await _service.ListAllAsync(input)).ToActionResult(this);
}
