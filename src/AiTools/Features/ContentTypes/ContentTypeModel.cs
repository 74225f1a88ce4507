/*
 * Describes one content type for the client by numeric ID, GUID, name and display label.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypes {
    public class ContentTypeModel {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string? Name { get; set; }
        public string? DisplayName { get; set; }
    }
}
