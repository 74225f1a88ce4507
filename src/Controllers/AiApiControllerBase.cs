/*
 * Gives derived controllers a route on top of ApiControllerBase's shared attributes.
 */
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Controllers;

[Route("Dorvatix.CMS.AiAssistant/api/1/[controller]/[action]")]
public abstract class AiApiControllerBase : ApiControllerBase;
