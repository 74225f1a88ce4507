/*
 * Asynchronously loads media for an untyped value as a Stream.
 */
namespace Dorvatix.CMS.AiAssistant.Media;

public interface IMediaLoader
{
    Task<Stream> LoadMediaAsync(object value);
}
