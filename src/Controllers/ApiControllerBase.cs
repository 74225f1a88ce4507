/*
 * Shared base for API controllers: applies the add-on's authorize attribute and API-controller
 * behavior, hides them from API exploration, marks them version-neutral and declares JSON
 * responses.
 */
using Asp.Versioning;
using Dorvatix.CMS.AiAssistant.Attributes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Controllers;

[AiAssistantAuthorizeAttribute(false)]
[ApiController]
[ApiExplorerSettings(IgnoreApi = true)]
[ApiVersionNeutral]
[Produces("application/json")]
public abstract class ApiControllerBase : ControllerBase;
