/*
 * Declares one call that fetches a content type's properties by that content type's Guid.
 */
using System;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypeProperties;

public interface IContentTypePropertyService
{
    Task<GetContentTypePropertiesResponse> GetByGuidAsync(Guid contentTypeGuid);
}
