/*
 * Opens a media stream from a string that is either a content link or a URL.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.MediaLoaders;

internal interface IMediaLoader
{
    Task<Stream> LoadMediaAsync(string contentLinkOrUrl);
}
