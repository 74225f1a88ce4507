/*
 * Reads and writes FAQ blocks in content area items, which either link shared content through
 * ContentLink or hold an inline block. InlineBlock is reached by reflection, looked up once, so
 * the helpers return null or false where that property is missing.
 */
using System.Reflection;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal static class ContentAreaItemFaqExtensions
{
    private static readonly PropertyInfo? InlineBlockProperty =
        typeof(ContentAreaItem).GetProperty("InlineBlock");

    public static IFaq? GetFaqFromContentAreaItem(this ContentAreaItem item)
    {
        try
        {
            // Loaded content is tried first and the inline block second. Any exception from either
            // step yields null instead of propagating.
            return item.LoadContent() as IFaq ?? item.GetInlineBlock() as IFaq;
        }
        catch
        {
            return null;
        }
    }

    public static bool IsShared(this ContentAreaItem item) => !ContentReference.IsNullOrEmpty(item.ContentLink);

    public static object? GetInlineBlock(this ContentAreaItem item) => InlineBlockProperty?.GetValue(item);

    public static bool TrySetInlineBlock(this ContentAreaItem item, BlockData block)
    {
        if (InlineBlockProperty is not { CanWrite: true })
        {
            return false;
        }

        InlineBlockProperty.SetValue(item, block);
        return true;
    }

    /// <summary>
    /// ContentLink and InlineBlock are excluded, so the target keeps its own content source and
    /// takes only the remaining writable settings.
    /// </summary>
    public static void CopySettingsTo(this ContentAreaItem source, ContentAreaItem target)
    {
        FaqBlockPropertyCopier.CopyPublicWritableProperties(
            source,
            target,
            ["ContentLink", "InlineBlock"]);
    }
}
