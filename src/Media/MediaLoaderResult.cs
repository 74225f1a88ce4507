/*
 * Carries the image name, its open stream, or the error.
 */
using System.IO;

namespace Dorvatix.CMS.AiAssistant.Media;

public class MediaLoaderResult
{
    public string ImageName { get; set; }
    public Stream Stream { get; set; }
    public string ErrorMessage { get; set; }
}
