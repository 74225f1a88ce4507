/*
 * Exposes four GET endpoints for GA4 event reports, each binding its input model from the query
 * string and handing it, with the request's cancellation token, to the event dashboard service.
 * Every action carries the AiToolsValidateInput filter, and the service result is turned into the
 * HTTP response by ToActionResult. The controller holds no state beyond the injected service and
 * adds no logic of its own.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Provides BFF API endpoints for GA4 event reports in the SEO dashboard.
/// </summary>
public class EventDashboardController : AiToolsApiControllerBase
{
    /// <summary>
    /// Service that produces every event report; the actions only forward to it.
    /// </summary>
    private readonly IEventDashboardService _eventDashboardService;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventDashboardController"/> class.
    /// </summary>
    public EventDashboardController(IEventDashboardService eventDashboardService)
    {
        _eventDashboardService = eventDashboardService;
    }

    /// <summary>
    /// Gets event overview metrics and period comparison.
    /// </summary>
    /// <param name="input">The request input.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The event overview response.</returns>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetEventOverviewResponse>> GetEventOverview([FromQuery] GetEventOverviewInput input, CancellationToken cancellationToken)
    {
        // The result is converted with ToActionResult against this controller, so the response
        // shape is decided by that extension and not here.
        var result = await _eventDashboardService.GetEventOverviewAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }

    /// <summary>
    /// Gets key event contribution for the selected period.
    /// </summary>
    /// <param name="input">The request input.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The key event contribution response.</returns>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetKeyEventContributionResponse>> GetKeyEventContribution([FromQuery] GetKeyEventContributionInput input, CancellationToken cancellationToken)
    {
        // The input's Limit is capped at 1 to 100 by its model and defaults to 5.
        var result = await _eventDashboardService.GetKeyEventContributionAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }

    /// <summary>
    /// Gets event performance rows for the selected period.
    /// </summary>
    /// <param name="input">The request input.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The event performance response.</returns>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetEventPerformanceResponse>> GetEventPerformance([FromQuery] GetEventPerformanceInput input, CancellationToken cancellationToken)
    {
        // Sorting and paging rules come from the input model's own Validate method.
        var result = await _eventDashboardService.GetEventPerformanceAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }

    /// <summary>
    /// Gets the selected event broken down by the requested dimension.
    /// </summary>
    /// <param name="input">The request input.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The event breakdown response.</returns>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetEventBreakdownResponse>> GetEventBreakdown([FromQuery] GetEventBreakdownInput input, CancellationToken cancellationToken)
    {
        // The event name is required and the dimension must come from the allowed breakdown list,
        // both enforced by the input model.
        var result = await _eventDashboardService.GetEventBreakdownAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }
}
