/*
 * Base for chat API controllers: it repeats ApiControllerBase's attributes and sets the route
 * template directly, rather than deriving from that class.
 */
using Asp.Versioning;
using Dorvatix.CMS.AiAssistant.Attributes;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Chat;

[AiAssistantAuthorizeAttribute(false)]
[ApiController]
[ApiExplorerSettings(IgnoreApi = true)]
[ApiVersionNeutral]
[Produces("application/json")]
[Route("Dorvatix.CMS.AiAssistant/api/1/[controller]/[action]")]
public abstract class ChatApiControllerBase : ControllerBase;
