/*
 * Classifies a content type by its model type as Page, Media or Block, checked in that order.
 * Anything else gets Unknown, and so does a null ModelType, because IsAssignableFrom returns false
 * for null.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.Extensions;

internal static class ContentTypeExtensions
{
    public static BaseContentType ToBaseContentType(this ContentType contentType)
    {
        if (typeof(PageData).IsAssignableFrom(contentType.ModelType))
        {
            return BaseContentType.Page;
        }

        if (typeof(MediaData).IsAssignableFrom(contentType.ModelType))
        {
            return BaseContentType.Media;
        }

        if (typeof(BlockData).IsAssignableFrom(contentType.ModelType))
        {
            return BaseContentType.Block;
        }

        return BaseContentType.Unknown;
    }
}
