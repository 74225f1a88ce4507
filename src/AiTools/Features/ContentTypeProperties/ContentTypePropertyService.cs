/*
 * Loads one content type by GUID and sorts its property definitions into those usable as sources
 * and those usable as targets. Each test uses the shared property definition filter. The async
 * entry point runs the synchronous work on a thread-pool task. A GUID that matches no content type
 * ends in EntityNotFoundException with a localized message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EPiServer.DataAbstraction;

using Dorvatix.CMS.AiAssistant.AiTools.Exceptions;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

using static Dorvatix.CMS.AiAssistant.Infrastructure.Localization.LocalizationResources;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypeProperties {
    internal class ContentTypePropertyService : IContentTypePropertyService {
        private IContentTypeRepository _contentTypeRepository;
        private IPropertyDefinitionFilter _propertyDefinitionFilter;
        private ILocalizationService _localizationService;

        public ContentTypePropertyService(IContentTypeRepository contentTypeRepository, IPropertyDefinitionFilter propertyDefinitionFilter, ILocalizationService localizationService) {
            _contentTypeRepository = contentTypeRepository;
            _propertyDefinitionFilter = propertyDefinitionFilter;
            _localizationService = localizationService;
        }

        public Task<GetContentTypePropertiesResponse> GetByGuidAsync(Guid contentTypeGuid) {
            // The repository calls are synchronous, so Task.Run moves them off the calling thread.
            // Any exception, including not found, surfaces when the task is awaited.
            return Task.Run(() => GetByGuid(contentTypeGuid));
        }

        private GetContentTypePropertiesResponse GetByGuid(Guid contentTypeGuid) {
            ContentType contentType = _contentTypeRepository.Load(contentTypeGuid);
            // A null result is treated as not found. The translated ContentTypeNotFound text is
            // used as a format string, with the GUID as its argument.
            if (contentType == null) {
                throw new EntityNotFoundException(string.Format(_localizationService.Translate(() => ContentTypeProperty.ContentTypeNotFound), contentTypeGuid));
            }

            List<ContentTypePropertyModel> sourcePropertiesModels = new List<ContentTypePropertyModel>();
            List<ContentTypePropertyModel> targetPropertiesModels = new List<ContentTypePropertyModel>();
            foreach (PropertyDefinition property in contentType.PropertyDefinitions) {
                // The two tests are independent, so one property can land in both lists, in one,
                // or in neither. A false result from either filter means the property is kept, and
                // definition order is preserved in each list.
                if (_propertyDefinitionFilter.FilterSourceProperty(property) == false) {
                    sourcePropertiesModels.Add(new ContentTypePropertyModel {
                        Id = property.ID,
                        Name = property.Name,
                        Type = property.Type.Name
                    });
                }

                if (_propertyDefinitionFilter.FilterTargetProperty(property) == false) {
                    targetPropertiesModels.Add(new ContentTypePropertyModel {
                        Id = property.ID,
                        Name = property.Name,
                        Type = property.Type.Name
                    });
                }
            }

            return new GetContentTypePropertiesResponse {
                Data = new ContentTypePropertiesResponseModel {
                    SourceProperties = sourcePropertiesModels,
                    TargetProperties = targetPropertiesModels
                }
            };
        }
    }
}
