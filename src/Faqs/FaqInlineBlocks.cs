/*
 * Builds ContentArea items that hold FAQ blocks inline. When possible, an existing inline block is
 * cloned and updated from the row. Otherwise the row's own block is reused if it is not IContent,
 * or a new block of the row's FAQ type is created and filled by copying properties.
 */
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal static class FaqInlineBlocks
{
    public static bool IsEnabled()
    {
        try
        {
            var options = ServiceLocator.Current.GetInstance<global::EPiServer.Web.UIOptions>();
            // The setting is read by reflection, so a UIOptions without this property yields null
            // and the feature counts as off.
            var value = options.GetType().GetProperty("InlineBlocksInContentAreaEnabled")?.GetValue(options);
            return value is bool enabled && enabled;
        }
        catch
        {
            // Any failure, such as the service not resolving, is treated as disabled.
            return false;
        }
    }

    public static bool TryUpdateItem(ContentAreaItem existingItem, FaqContentAreaRow row, out ContentAreaItem item)
    {
        item = null;
        var existingBlock = existingItem.GetInlineBlock();
        if (existingBlock is null || !TryCreateItem(row, out item, existingBlock))
        {
            return false;
        }

        // The replaced item's settings are copied onto the new item.
        existingItem.CopySettingsTo(item);

        return true;
    }

    public static bool TryCreateItem(FaqContentAreaRow row, out ContentAreaItem item, object existingBlock = null)
    {
        item = new ContentAreaItem();
        var block = CreateBlock(row, existingBlock);

        if (block is not null && item.TrySetInlineBlock(block))
        {
            return true;
        }

        item = null;
        return false;
    }

    private static BlockData CreateBlock(FaqContentAreaRow row, object existingBlock)
    {
        if (existingBlock is BlockData existing)
        {
            var writableClone = existing.CreateWritableClone();
            // The clone is used only when the row applies to it. Otherwise the code falls through
            // and builds a block from the row.
            if ((writableClone is not null) && row.TryApplyTo(writableClone))
            {
                return writableClone;
            }
        }

        // A row block that is not IContent can be placed inline as it is.
        if (row.Faq is BlockData existingFaqBlock && existingFaqBlock is not IContent)
        {
            return existingFaqBlock;
        }

        if (!typeof(BlockData).IsAssignableFrom(row.FaqType) || Activator.CreateInstance(row.FaqType) is not BlockData block)
        {
            return null;
        }

        FaqBlockPropertyCopier.CopyPublicWritableProperties(
            row.Faq,
            block,
            FaqBlockPropertyCopier.GetInlineBlockExcludedPropertyNames());

        if (block is IFaq faqBlock)
        {
            // Keeps the existing block's id when it is set, otherwise the row's id, otherwise
            // Guid.Empty.
            var existingId = (existingBlock as IFaq)?.Id ?? Guid.Empty;
            faqBlock.Id = existingId != Guid.Empty ? existingId : row.Faq is IFaq faq ? faq.Id : Guid.Empty;
        }

        return block;
    }
}
