/*
 * Base of the AI Tools app's API controllers: the add-on's shared API attributes (editor policy)
 * with the AI Tools route prefix.
 */
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Controllers;

// Every AI Tools action answers an exception with the add-on's ErrorResponse (licence refusal,
// validation and not-found 400; anything else, e.g. an unreachable database, 500).
[AiToolsHandleException]
[Route(AiToolsModule.ApiPrefix + "/api/1/[controller]/[action]")]
public abstract class AiToolsApiControllerBase : ApiControllerBase;
