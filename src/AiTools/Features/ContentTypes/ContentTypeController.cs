/*
 * Exposes a GET endpoint that lists content types with at least one usable source property. The
 * list comes from IContentTypeService and is converted into an action result.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;

using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypes {
    public class ContentTypeController : AiToolsApiControllerBase {
        private IContentTypeService _contentTypeService;

        public ContentTypeController(IContentTypeService contentTypeService) {
            _contentTypeService = contentTypeService;
        }

        [HttpGet]
        public ActionResult<ListContentTypesResponse> List() {
            var response = _contentTypeService.List();
            return response.ToActionResult(this);
        }
    }
}
