/*
 * Base of the AI Tools app's API controllers: the add-on's shared API attributes (editor policy)
 * with the AI Tools route prefix.
 */
using Dorvatix.CMS.AiAssistant.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Controllers;

[Route(AiToolsModule.ApiPrefix + "/api/1/[controller]/[action]")]
public abstract class AiToolsApiControllerBase : ApiControllerBase;
