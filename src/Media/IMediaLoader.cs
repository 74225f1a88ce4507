/*
 * Loads media from an untyped value asynchronously, returning a MediaLoaderResult.
 */
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Media;

public interface IMediaLoader
{
    Task<MediaLoaderResult> LoadMediaAsync(object value);
}
