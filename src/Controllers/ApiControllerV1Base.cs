using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Controllers;

/// <summary>
/// [controller] becomes the class name without its suffix. OptionsController maps to
/// api/Dorvatix.CMS.AiAssistant/1/Options.
/// </summary>
[Route("api/Dorvatix.CMS.AiAssistant/1/[controller]")]
public abstract class ApiControllerV1Base : ApiControllerBase
{
}
