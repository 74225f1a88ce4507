/*
 * Reads an IContent item's media as a Stream, tied to one named content provider.
 */
using System.IO;
using System.Threading.Tasks;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Media;

public interface IContentMediaLoader
{
    string ContentProviderName { get; }

    Task<Stream> LoadAsync(IContent content);
}
