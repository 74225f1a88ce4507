/*
 * Abstract API controller base that applies the AiAssistantPolicy authorization to every derived
 * controller.
 */
using Dorvatix.CMS.AiAssistant.Attributes;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Controllers;

[ApiController]
[AiAssistantAuthorize]
public abstract class ApiControllerBase : ControllerBase
{
}
