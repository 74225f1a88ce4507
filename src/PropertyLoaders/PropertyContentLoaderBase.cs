/*
 * Finds a content property by a dotted path, going one segment at a time through inline blocks,
 * lists and content areas. The first segment may carry a zero-based index in brackets that picks
 * an item from a list or content area. The rest of the path is then resolved recursively against
 * the item found. Every level ends in GetPropertyDataByName, which matches by name or display
 * name, so subclasses can change the lookup by overriding it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.PropertyLoaders
{
    public abstract class PropertyContentLoaderBase
    {
        /// <summary>
        /// Example: "Hero.Title" reads the block in Hero and then its Title, and "Cards[1].Image"
        /// takes the second item of the list or content area Cards and then its Image. If any step
        /// cannot be followed, the whole path is looked up as one name, which usually gives null.
        /// </summary>
        protected virtual PropertyData GetPropertyData(IContentData contentData, string propertyName)
        {
            var separatorIndex = propertyName.IndexOf('.');

            if (separatorIndex > 0)
            {
                var blockPropertyName = propertyName.Substring(0, separatorIndex);
                // The bracket part is cut off the name; the index is used only by the list and
                // content-area branches below.
                var name = TryGetIndexedPropertyName(blockPropertyName, out var itemIndex)
                    ? blockPropertyName.Substring(0, blockPropertyName.IndexOf('['))
                    : blockPropertyName;
                var propertyData = GetPropertyDataByName(contentData, name);
                // Everything after the first dot, which may hold further dots for deeper levels.
                var propertyPath = propertyName.Substring(separatorIndex + 1, propertyName.Length - separatorIndex - 1);

                if (propertyData != null && propertyData.IsPropertyData && propertyData.Type == PropertyDataType.Block
                    && propertyData.Value is IContentData inlineBlock)
                {
                    return GetPropertyData(inlineBlock, propertyPath);
                }

                if (propertyData?.Value is IList list && itemIndex.HasValue && TryGetListItem(list, itemIndex.Value, out var listItem)
                    && listItem is IContentData listItemContent)
                {
                    return GetPropertyData(listItemContent, propertyPath);
                }

                if (propertyData?.Value is ContentArea contentAreaFromProperty && itemIndex.HasValue
                    && TryGetContentAreaItem(contentAreaFromProperty.Items, itemIndex.Value, out var contentAreaItem)
                    && TryGetContentAreaItemContent(contentAreaItem, out var itemContent))
                {
                    return GetPropertyData(itemContent, propertyPath);
                }

                // A property holding a single ContentAreaItem is followed directly, without an
                // index.
                if (propertyData?.Value is ContentAreaItem contentAreaItem2 && TryGetContentAreaItemContent(contentAreaItem2, out var directItemContent))
                {
                    return GetPropertyData(directItemContent, propertyPath);
                }
            }

            // Reached for a path without a dot, a path starting with a dot, or any step that could
            // not be followed.
            return GetPropertyDataByName(contentData, propertyName);
        }

        /// <summary>
        /// Matches text that ends in digits in brackets, such as "Cards[12]". A digit string too
        /// large for int fails TryParse, so the name keeps its brackets and its lookup will not
        /// find the list.
        /// </summary>
        private static bool TryGetIndexedPropertyName(string propertyName, out int? itemIndex)
        {
            itemIndex = null;

            var match = Regex.Match(propertyName, @"^(?<name>.+)\[(?<index>\d+)\]$");
            if (!match.Success || !int.TryParse(match.Groups["index"].Value, out var parsedItemIndex))
            {
                return false;
            }

            itemIndex = parsedItemIndex;
            return true;
        }

        /// <summary>
        /// An out-of-range index returns false instead of throwing.
        /// </summary>
        private static bool TryGetListItem(IList list, int itemIndex, out object item)
        {
            item = null;

            if (itemIndex < 0 || itemIndex >= list.Count)
            {
                return false;
            }

            item = list[itemIndex];
            return true;
        }

        /// <summary>
        /// Same bounds check as TryGetListItem, applied to content-area items.
        /// </summary>
        private static bool TryGetContentAreaItem(IList<ContentAreaItem> items, int itemIndex, out ContentAreaItem item)
        {
            item = null;

            if (itemIndex < 0 || itemIndex >= items.Count)
            {
                return false;
            }

            item = items[itemIndex];
            return true;
        }

        /// <summary>
        /// Prefers the item's inline block, then the content LoadContent returned, then an
        /// InlineBlock property found by reflection on the item's runtime type. Returns false when
        /// none of these gives content.
        /// </summary>
        private static bool TryGetContentAreaItemContent(ContentAreaItem item, out IContentData content)
        {
            content = null;
            var loadedContent = item.LoadContent();

            if (item.InlineBlock is { } inlineBlock)
            {
                content = inlineBlock;
                return true;
            }

            if (loadedContent != null)
            {
                content = loadedContent;
                return true;
            }

            if (item.GetType().GetProperty("InlineBlock")?.GetValue(item) is IContentData propertyInlineBlock)
            {
                content = propertyInlineBlock;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first property, in order, whose Name or translated display name equals
        /// propertyName ignoring case; null when none matches.
        /// </summary>
        protected virtual PropertyData GetPropertyDataByName(IContentData contentData, string propertyName)
        {
            return contentData.Property
                .Where(propertyData => propertyData.IsPropertyData)
                .FirstOrDefault(propertyData => string.Equals(propertyName, propertyData.Name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(propertyName, propertyData.TranslateDisplayName(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Only the exact, case-sensitive name "Name" is supported; any other name returns null.
        /// </summary>
        protected virtual string GetMetaDataProperty(IContent content, string propertyName)
        {
            return propertyName == "Name" ? content.Name : null;
        }
    }
}
