/*
 * List response type carrying the ContentTypeModel entries returned by the content type endpoint.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypes {
    public class ListContentTypesResponse : ListResponse<ContentTypeModel> { }
}
