/*
 * Outcome of one image load: EmbeddedBase64 and SourceContentLink on success, otherwise
 * ErrorMessage.
 */
namespace Dorvatix.CMS.AiAssistant.PropertyLoaders
{
    public class PropertyImageLoaderResult
    {
        public string ImageName { get; set; }
        public string EmbeddedBase64 { get; set; }
        public string ErrorMessage { get; set; }
        public object SourceContentLink { get; set; }
    }
}
