/*
 * Admin API for the current user's Google connections: list them, connect one from an OAuth
 * authorization code, test one and disconnect one. Each action hands its input to
 * IGoogleConnectionService and maps the response with ToActionResult.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;

public class GoogleConnectionController(IGoogleConnectionService service) : AiToolsAdminApiControllerBase
{
    [HttpGet]
    [AiToolsHandleException]
    public async Task<ActionResult<ListConnectionsResponse>> List(CancellationToken cancellationToken)
        => (await service.ListAsync(cancellationToken)).ToActionResult(this);

    [HttpPost]
    [AiToolsValidateInput]
    [AiToolsHandleException]
    public async Task<ActionResult<ExchangeCodeResponse>> Exchange([FromBody] ExchangeCodeInput input, CancellationToken cancellationToken)
        => (await service.ExchangeAsync(input, cancellationToken)).ToActionResult(this);

    [HttpPost]
    [AiToolsHandleException]
    public async Task<ActionResult<TestConnectionResponse>> Test([FromBody] TestConnectionInput input, CancellationToken cancellationToken)
        => (await service.TestConnectionAsync(input, cancellationToken)).ToActionResult(this);

    [HttpDelete("{id:guid}")]
    [AiToolsHandleException]
    public async Task<ActionResult<DisconnectResponse>> Disconnect(Guid id, CancellationToken cancellationToken)
        => (await service.DisconnectAsync(id, cancellationToken)).ToActionResult(this);
}
