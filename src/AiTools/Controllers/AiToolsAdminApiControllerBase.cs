/*
 * Base of the AI Tools app's admin-only API controllers: the same attributes and route as
 * AiToolsApiControllerBase, under the add-on's admin policy.
 */
using Asp.Versioning;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Controllers;

[AiAssistantAuthorizeAttribute(true)]
[ApiController]
[ApiExplorerSettings(IgnoreApi = true)]
[ApiVersionNeutral]
[Produces("application/json")]
// Every AI Tools action answers an exception with the add-on's ErrorResponse (licence refusal,
// validation and not-found 400; anything else, e.g. an unreachable database, 500).
[AiToolsHandleException]
[Route(AiToolsModule.ApiPrefix + "/api/1/[controller]/[action]")]
public abstract class AiToolsAdminApiControllerBase : ControllerBase;
