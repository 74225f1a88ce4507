/*
 * Groups a content type's properties usable as sources and as targets. Both lists start empty
 * rather than null.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypeProperties {
    public class ContentTypePropertiesResponseModel {
        public List<ContentTypePropertyModel> SourceProperties { get; set; } = new List<ContentTypePropertyModel>();
        public List<ContentTypePropertyModel> TargetProperties { get; set; } = new List<ContentTypePropertyModel>();
    }
}
