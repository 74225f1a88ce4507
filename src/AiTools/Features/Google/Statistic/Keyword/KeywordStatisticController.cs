/*
 * Exposes two GET endpoints, one for a whole mapped site and one for a single page, that bind
 * their input from the query string and run the AiToolsValidateInput filter before the action.
 * Each hands the input to the keyword statistic service and turns the awaited result into an HTTP
 * response.
 */
using System.Net.Http.Json;
using System.Threading.Tasks;

using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Keyword
{
	public class KeywordStatisticController : AiToolsApiControllerBase
	{
		private readonly IKeywordStatisticService _keywordStatisticService;

		public KeywordStatisticController(IKeywordStatisticService service)
		{
			_keywordStatisticService = service;
		}

		[HttpGet]
		[AiToolsValidateInput]
		public async Task<ActionResult<ListKeywordStatisticResponse>> List([FromQuery] ListKeywordStatisticInput input)
		{
			// The service call is awaited first so that ToActionResult runs on the finished
			// result, and the controller itself is passed in to build the response.
			return (await _keywordStatisticService.ListKeywordStatisticAsync(input)).ToActionResult(this);
		}

		[HttpGet]
		[AiToolsValidateInput]
		public async Task<ActionResult<ListKeywordStatisticByPageResponse>> ListByPage([FromQuery] ListKeywordStatisticByPageInput input)
		{
			return (await _keywordStatisticService.ListKeywordStatisticByPageAsync(input)).ToActionResult(this);
		}
	}
}
