/*
 * Lists the CMS content types worth offering to the assistant. Every type in the content type
 * repository is sorted by display name. A type is kept only if at least one of its property
 * definitions passes the shared source-property filter. The kept types are mapped to
 * ContentTypeModel in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EPiServer.DataAbstraction;

using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypes {
    public class ContentTypeService : IContentTypeService {
        private IContentTypeRepository _contentTypeRepository;
        private IPropertyDefinitionFilter _propertyDefinitionFilter;

        public ContentTypeService(IContentTypeRepository contentTypeRepository, IPropertyDefinitionFilter propertyDefinitionFilter) {
            _contentTypeRepository = contentTypeRepository;
            _propertyDefinitionFilter = propertyDefinitionFilter;
        }

        public ListContentTypesResponse List() {
            List<ContentTypeModel> result = new List<ContentTypeModel>();
            // Sorting happens before filtering, so the result keeps display-name order. The sort
            // uses the raw DisplayName, not the label built in ToModel.
            IEnumerable<ContentType> contentTypes = _contentTypeRepository.List().OrderBy(x => x.DisplayName);

            foreach (ContentType contentType in contentTypes) {
                bool supported = false;
                foreach (PropertyDefinition propertyDefinition in contentType.PropertyDefinitions) {
                    // A false result from FilterSourceProperty means the property can serve as a
                    // source. One such property is enough, so the loop stops at the first one it
                    // finds.
                    if (_propertyDefinitionFilter.FilterSourceProperty(propertyDefinition) == false) {
                        supported = true;
                        break;
                    }
                }

                if (supported) {
                    result.Add(ToModel(contentType));
                }
            }

            return new ListContentTypesResponse {
                Data = result
            };
        }

        /// <summary>
        /// The label joins FullName with the numeric ID, so a type named Article with ID 12 shows
        /// as "Article (12)", which keeps types with equal names apart.
        /// </summary>
        private static ContentTypeModel ToModel(ContentType contentType) {
            return new ContentTypeModel {
                Id = contentType.ID,
                Guid = contentType.GUID,
                Name = contentType.Name,
                DisplayName = $"{contentType.FullName} ({contentType.ID})"
            };
        }
    }
}
