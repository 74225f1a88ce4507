/*
 * Exposes the retention dashboard as three GET endpoints. Each endpoint binds its input from the
 * query string and passes it, together with the request's cancellation token, to the retention
 * service. It then converts the service's response into an action result through ToActionResult.
 * The controller holds no logic of its own, and validation is attached to each action through
 * AiToolsValidateInput.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class RetentionDashboardController : AiToolsApiControllerBase
{
    private readonly IRetentionDashboardService _retentionDashboardService;

    /// <summary>
    /// The retention service comes in through the constructor and is the controller's only
    /// collaborator.
    /// </summary>
    public RetentionDashboardController(IRetentionDashboardService retentionDashboardService)
    {
        _retentionDashboardService = retentionDashboardService;
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetRetentionOverviewResponse>> GetRetentionOverview([FromQuery] GetRetentionOverviewInput input, CancellationToken cancellationToken)
    {
        var results = await _retentionDashboardService.GetRetentionOverviewAsync(input, cancellationToken);
        return results.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetRetentionCohortResponse>> GetRetentionCohort([FromQuery] GetRetentionCohortInput input, CancellationToken cancellationToken)
    {
        var results = await _retentionDashboardService.GetRetentionCohortAsync(input, cancellationToken);
        return results.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetRetentionUserMixOverviewResponse>> GetRetentionUserMixOverview([FromQuery] GetRetentionUserMixOverviewInput input, CancellationToken cancellationToken)
    {
        var results = await _retentionDashboardService.GetRetentionUserMixOverviewAsync(input, cancellationToken);
        return results.ToActionResult(this);
    }
}
