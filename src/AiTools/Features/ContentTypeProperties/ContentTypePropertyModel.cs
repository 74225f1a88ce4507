/*
 * Describes one property definition by its ID, its name and the name of its type.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypeProperties {
    public class ContentTypePropertyModel {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Type { get; set; }
    }
}
