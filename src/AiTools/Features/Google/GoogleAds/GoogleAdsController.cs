/*
 * HTTP endpoints the AI tools call to reach Google Ads data. Each action forwards its input and
 * cancellation token to the Ads service and converts the service result into an action result.
 * Exceptions are handled by the HandleException filter. Actions that take input also pass through
 * input validation first.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds
{
    public class GoogleAdsController : AiToolsApiControllerBase
    {
        private readonly IGoogleAdsService _googleAdsService;

        public GoogleAdsController(IGoogleAdsService googleAdsService)
        {
            _googleAdsService = googleAdsService;
        }

        /// <summary>
        /// Takes no input, so there is no validation attribute; it lists every customer the service
        /// can reach.
        /// </summary>
        [HttpGet]
        [HandleException]
        public async Task<ActionResult<ListGoogleAdsCustomersResponse>> ListCustomers(
            CancellationToken cancellationToken)
        {
            var result = await _googleAdsService.ListCustomersAsync(cancellationToken);

            return result.ToActionResult(this);
        }

        /// <summary>
        /// Email and LoginCustomerId come from the query string, and both are required by the input
        /// class.
        /// </summary>
        [HttpGet]
        [AiToolsValidateInput]
        [HandleException]
        public async Task<ActionResult<ListGoogleAdsCustomerHierarchyResponse>> ListCustomerHierarchy(
            [FromQuery] ListGoogleAdsCustomerHierarchyInput input,
            CancellationToken cancellationToken)
        {
            // The named argument skips any optional parameters that sit between input and token in
            // the service signature.
            var result = await _googleAdsService.ListCustomerHierarchyAsync(input, cancellationToken: cancellationToken);

            return result.ToActionResult(this);
        }

        /// <summary>
        /// Period and Keyword are optional query values, and only ContentId is required.
        /// </summary>
        [HttpGet]
        [AiToolsValidateInput]
        [HandleException]
        public async Task<ActionResult<GoogleAdsDailyMetricsResponse>> DailyMetrics(
            [FromQuery] GetGoogleAdsDailyMetricsInput input,
            CancellationToken cancellationToken)
        {
            var result = await _googleAdsService.GetDailyMetricsAsync(input, cancellationToken);

            return result.ToActionResult(this);
        }

        /// <summary>
        /// POST with a JSON body, because the month range and keyword are sent together as one
        /// object.
        /// </summary>
        [HttpPost]
        [AiToolsValidateInput]
        [HandleException]
        public async Task<ActionResult<GoogleAdsKeywordHistoricalMetricsResponse>> KeywordHistoricalMetrics(
            [FromBody] GenerateKeywordHistoricalMetricsInput input,
            CancellationToken cancellationToken)
        {
            var result = await _googleAdsService.GenerateKeywordHistoricalMetricsAsync(input, cancellationToken);

            return result.ToActionResult(this);
        }
    }
}
