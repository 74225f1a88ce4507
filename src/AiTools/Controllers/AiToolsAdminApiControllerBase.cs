/*
 * Base of the AI Tools app's admin-only API controllers: the same attributes and route as
 * AiToolsApiControllerBase, under the add-on's admin policy.
 */
using Asp.Versioning;
using Dorvatix.CMS.AiAssistant.Attributes;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Controllers;

[AiAssistantAuthorizeAttribute(true)]
[ApiController]
[ApiExplorerSettings(IgnoreApi = true)]
[ApiVersionNeutral]
[Produces("application/json")]
[Route(AiToolsModule.ApiPrefix + "/api/1/[controller]/[action]")]
public abstract class AiToolsAdminApiControllerBase : ControllerBase;
