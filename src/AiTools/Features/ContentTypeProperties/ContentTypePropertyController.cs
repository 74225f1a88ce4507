/*
 * Exposes a GET endpoint that returns the source and target properties of one content type, chosen
 * by the contentTypeGuid query parameter. The service does the lookup, and an unknown GUID raises
 * EntityNotFoundException there rather than being handled in this controller.
 */
using System;
using System.Threading.Tasks;

using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;

using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypeProperties {
    public class ContentTypePropertyController : AiToolsApiControllerBase {
        private IContentTypePropertyService _contentTypePropertyService;

        public ContentTypePropertyController(IContentTypePropertyService contentTypePropertyService) {
            _contentTypePropertyService = contentTypePropertyService;
        }

        [HttpGet]
        public async Task<ActionResult<GetContentTypePropertiesResponse>> Get([FromQuery] Guid contentTypeGuid) {
            var response = await _contentTypePropertyService.GetByGuidAsync(contentTypeGuid);
            return response.ToActionResult(this);
        }
    }
}
