/*
 * Picks the registered IContentMediaLoader for a content item's provider: the first loader whose
 * ContentProviderName equals the provider name of the content's link (ignoring case). Null when
 * the content is null or no loader serves its provider, so MediaLoader reads the binary data.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Media;

public class ContentMediaLoaderResolver
{
    private readonly IEnumerable<IContentMediaLoader> _contentMediaLoaders;

    public ContentMediaLoaderResolver(IEnumerable<IContentMediaLoader> contentMediaLoaders)
    {
        _contentMediaLoaders = contentMediaLoaders;
    }

    public virtual IContentMediaLoader Resolve(IContent content)
    {
        var providerName = content?.ContentLink?.ProviderName;
        if (string.IsNullOrEmpty(providerName))
        {
            return null;
        }

        return _contentMediaLoaders.FirstOrDefault(x =>
            string.Equals(x.ContentProviderName, providerName, StringComparison.OrdinalIgnoreCase));
    }
}
