/*
 * Declares a synchronous call that lists content types.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypes;

public interface IContentTypeService
{
    ListContentTypesResponse List();
}
