/*
 * Result-data response type wrapping the source and target property lists of one content type.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypeProperties {
    public class GetContentTypePropertiesResponse : ResultDataResponse<ContentTypePropertiesResponseModel> { }
}
