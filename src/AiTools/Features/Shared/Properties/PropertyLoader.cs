/*
 * Resolves CMS content properties from dotted paths such as "Blocks[2].Heading" and builds pairs
 * that link a target property with the source values that should feed it. GetPropertyData walks
 * one path segment at a time through nested blocks, lists and content areas, and reads a bracketed
 * number as an item index. GetSourceTargetPropertyDataPairs chooses one of two strategies. A
 * page-structure scan first collects sources from a prioritised list of search contents through
 * GetSourceProperties and FindSourceProperties, then walks the target content with the recursive
 * GetPropertyDataPairs. A property-configuration lookup resolves configured paths directly,
 * expanding a target inside a block list into one pair per item. ShouldUseSourceProperty ranks
 * competing sources, and every pair gets an owner content before it is returned.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Faqs;
using System.Collections;
using System.Text.RegularExpressions;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

internal class PropertyLoader : IPropertyLoader
{
    /// <summary>
    /// Both repositories are used only by the recursive structure walk, to load a matched
    /// property's definition and then the content type that declares it. A property whose
    /// definition or content type fails to load is never recorded as source or target.
    /// </summary>
    protected readonly IContentTypeRepository ContentTypeRepository;
    protected readonly IPropertyDefinitionRepository PropertyDefinitionRepository;

    public PropertyLoader(IContentTypeRepository contentTypeRepository, IPropertyDefinitionRepository propertyDefinitionRepository)
    {
        ContentTypeRepository = contentTypeRepository;
        PropertyDefinitionRepository = propertyDefinitionRepository;
    }

    /// <summary>
    /// Resolves one segment per call and recurses on the rest. The text before the first dot names
    /// a property on contentData, with an optional trailing [n] index, and the remainder is
    /// resolved on the value found there. Example: "Teasers[1].Heading" looks up "Teasers", takes
    /// item 1 of its list, then resolves "Heading" on that item. A path with no dot, or one
    /// starting with a dot, is matched against property names exactly as written, so an index in
    /// the last segment is never interpreted. A missing property, null value, bad index or
    /// unsupported value type yields null.
    /// </summary>
    public PropertyData GetPropertyData(IContentData contentData, string propertyName)
    {
        var indexOfChosenSeparation = propertyName.IndexOf('.');

        if (indexOfChosenSeparation > 0)
        {
            var propertyNameToCheck = propertyName.Substring(0, indexOfChosenSeparation); // Even though we search for children the parent is the one to get check first which can be ok or null
            // Only the last bracketed index of the segment is removed, so "Items[3]" becomes
            // "Items" for the name lookup, while propertyNameToCheck keeps the index for
            // GetIndexInList.
            var propertyNameWithoutIndexToCheck = Regex.Replace(propertyNameToCheck, @"\[\d+\](?=[^[]*$)", string.Empty);

            var property = contentData.Property.FirstOrDefault(x => x.Name == propertyNameWithoutIndexToCheck);

            if (property?.Value == null || indexOfChosenSeparation + 1 >= propertyName.Length) //Separation after current level is the last one so no more properties to check
            {
                return null;
            }

            if (property.Value is IContentData propertyContent)
            {
                // A nested block is followed only when the segment carries no index, so
                // "Hero[0].Title" on a block-valued property falls through to the final null.
                if (property.Name == propertyNameToCheck)
                {
                    return GetPropertyData(propertyContent, propertyName.Substring(indexOfChosenSeparation + 1));
                }
            }
            else
            {
                if (property.Value is IList list)
                {
                    // A list needs an in-range index in the segment; without one, or with one past
                    // the end, the path does not resolve.
                    if (!GetIndexInList(propertyNameToCheck, list, out var itemIndex))
                    {
                        return null;
                    }

                    // Only items that are themselves content data can hold the next segment, so a
                    // list of plain values ends the walk here.
                    if (list[itemIndex] is not IContentData contentItem)
                    {
                        return null;
                    }

                    return GetPropertyData(contentItem, propertyName.Substring(indexOfChosenSeparation + 1));
                }

                if (property.Value is ContentArea contentArea)
                {
                    // For a content area the index selects an entry in Items, and the rest of the
                    // path is read from that entry's inline block, so entries without one resolve
                    // to null.
                    if (!GetIndexInList(propertyNameToCheck, contentArea.Items, out var itemIndex))
                    {
                        return null;
                    }

                    var item = contentArea.Items[itemIndex];

                    return GetPropertyDataFromInlineBlock(propertyName, item, indexOfChosenSeparation);
                }

                // A single content area item takes no index; any index written in the segment is
                // ignored here.
                if (property.Value is ContentAreaItem contentAreaItem)
                {
                    return GetPropertyDataFromInlineBlock(propertyName, contentAreaItem, indexOfChosenSeparation);
                }
            }

            return null;
        }

        // With no dot left this is the final segment, matched by exact name on the current level.
        return contentData.Property.FirstOrDefault(x => x.Name == propertyName);
    }

    /// <summary>
    /// Reads InlineBlock through reflection on the item's runtime type and continues with the part
    /// of propertyName after the dot at index, which the caller found in the same string. Items
    /// whose inline block is null or not content data give null.
    /// </summary>
    private PropertyData GetPropertyDataFromInlineBlock(string propertyName, ContentAreaItem contentAreaItem, int index)
    {
        var contentAreaItemType = contentAreaItem.GetType();
        var inlineBlock = contentAreaItemType.GetProperty(nameof(ContentAreaItem.InlineBlock));

        if (inlineBlock != null)
        {
            var value = inlineBlock.GetValue(contentAreaItem) as IContentData;
            if (value is not null)
            {
                return GetPropertyData(value, propertyName.Substring(index + 1));
            }
        }

        return null;
    }

    /// <summary>
    /// Takes the first [n] in the segment as the item index and returns false when there is none or
    /// when it falls outside 0 to Count - 1. Example: "Faqs[2]" on a two-item list gives false.
    /// itemIndex is meaningful only when true is returned.
    /// </summary>
    private static bool GetIndexInList(string propertyNameToCheck, IList list, out int itemIndex)
    {
        itemIndex = 0;

        var regexMatch = Regex.Match(propertyNameToCheck, @"\[(\d+)\]");
        if (!regexMatch.Success)
        {
            return false;
        }

        itemIndex = int.Parse(regexMatch.Groups[1].Value);
        if (itemIndex < 0 || itemIndex >= list.Count)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the owner's own content reference when no source names are given or the owner is
    /// media, so the item itself serves as the source. Otherwise the comma-separated names are
    /// tried in order and the first non-null value wins. Entries are used exactly as split, without
    /// trimming, and null is returned when none has a value.
    /// </summary>
    public object? GetSourceData(IContent ownerContent, string? sourcePropertyNames)
    {
        if (string.IsNullOrEmpty(sourcePropertyNames) || ownerContent is MediaData)
        {
            return ownerContent.ContentLink;
        }

        foreach (var sourcePropertyName in sourcePropertyNames.Split(','))
        {
            var sourceValue = GetPropertyData(ownerContent, sourcePropertyName)?.Value;
            if (sourceValue is not null)
            {
                return sourceValue;
            }
        }

        return null;
    }

    /// <summary>
    /// Yields pairs lazily, so nothing runs until the caller enumerates. Attribute (page-structure) scans go to
    /// the container-aware walk, and every other scan type goes to the configured-path lookup.
    /// </summary>
    public IEnumerable<PropertyDataPair> GetSourceTargetPropertyDataPairs(IContent targetContent, IContent containerContent, ContentIssueProperty contentIssueProperty, IEnumerable<IContent>? sourceSearchContents = null)
    {
        // Media with no configured source names gets an extra pair whose source is the media
        // item's own reference. The method does not stop after it, so the scan below still yields
        // its pairs for the same media.
        if (!contentIssueProperty.SourcePropertyNames.Any())
        {
            if (targetContent is MediaData media)
            {
                yield return new PropertyDataPair
                {
                    SourceProperties =
                    [
                        new PropertyDataPair.SourceProperty { SourceValue = targetContent.ContentLink }
                    ],
                    TargetPropertyName = contentIssueProperty.TargetPropertyName ?? string.Empty,
                    TargetPropertyData = media.Property.FirstOrDefault(x => x.Name == contentIssueProperty.TargetPropertyName),
                    OwnerContent = targetContent
                };
            }
        }

        if (contentIssueProperty.ContentIssueScanType == ContentIssueScanType.Attribute)
        {
            foreach (var propertyDataPair in GetPropertyDataPairs(containerContent, targetContent, contentIssueProperty, sourceSearchContents))
            {
                yield return propertyDataPair;
            }
        }
        else
        {
            foreach (var propertyDataPair in GetPropertyDataPairsForPropertyConfiguration(targetContent, contentIssueProperty))
            {
                yield return propertyDataPair;
            }
        }
    }

    /// <summary>
    /// Walks every property of contentData depth-first and builds each property's dotted path from
    /// parentSourcePropertyName. Along the way it records matching sources and the first matching
    /// target, then recurses into nested blocks, list items and inline content area blocks. Each
    /// call, nested ones included, can yield its own pair at the end, so one scan may produce
    /// several pairs. sourcePriority and sourceOwnerContent are stamped on every source found here.
    /// The inherited dictionary carries sources already chosen by the caller or by
    /// GetSourceProperties.
    /// </summary>
    private IEnumerable<PropertyDataPair> GetPropertyDataPairs(IContentData contentData, ContentIssueProperty contentIssueProperty, string? parentSourcePropertyName = null, Dictionary<string, PropertyDataPair.SourceProperty>? inheritedSourceProperties = null, IContent? sourceOwnerContent = null, int sourcePriority = 0)
    {
        var targetPropertyName = contentIssueProperty.TargetPropertyName ?? string.Empty;
        PropertyData? targetPropertyData = null;
        // The dictionary is copied on every call. A nested level starts from the sources its
        // parent had chosen when it recursed, but its own choices never flow back to the parent or
        // to sibling branches. At the top level without inherited sources, every configured name
        // starts with no source.
        var sourceProperties = inheritedSourceProperties == null
            ? contentIssueProperty.SourcePropertyNames.ToDictionary(x => x, _ => (PropertyDataPair.SourceProperty?)null)
            : inheritedSourceProperties.ToDictionary(x => x.Key, x => x.Value);

        foreach (var property in contentData.Property)
        {
            var hierarchyPropertyName = ToHierarchyPropertyName(property.Name, parentSourcePropertyName);
            // A configured source name matches either the bare property name at any depth or the
            // full dotted path, with the bare name tried first.
            var propertyNameMatches = TryGetMatchedSourceProperty(sourceProperties, property.Name, hierarchyPropertyName, out var sourcePropertyName);
            // A bare-name target match is allowed only at the top level; below it the full path
            // must equal the configured target. Both checks require that no target was found yet
            // at this level, so the first matching property wins, and the value type must suit the
            // issue type.
            var matchTargetProperty = targetPropertyData == null && parentSourcePropertyName == null && property.Name == contentIssueProperty.TargetPropertyName && IsTargetPropertyTypeMatch(property, contentIssueProperty);
            var matchHierarchyTargetProperty = targetPropertyData == null && hierarchyPropertyName == contentIssueProperty.TargetPropertyName && IsTargetPropertyTypeMatch(property, contentIssueProperty);

            if (propertyNameMatches || matchTargetProperty || matchHierarchyTargetProperty)
            {
                var propertyDefinition = PropertyDefinitionRepository.Load(property.PropertyDefinitionID);
                if (propertyDefinition != null)
                {
                    var contentType = ContentTypeRepository.Load(propertyDefinition.ContentTypeID);
                    if (contentType != null)
                    {
                        if (contentType.GUID == contentIssueProperty.ContentTypeGuid || matchHierarchyTargetProperty || propertyNameMatches)
                        {
                            var candidateSourceProperty = new PropertyDataPair.SourceProperty
                            {
                                SourcePropertyName = hierarchyPropertyName,
                                SourceValue = property.Value,
                                OwnerContent = sourceOwnerContent,
                                SourcePriority = sourcePriority
                            };

                            // The candidate replaces the current choice only when
                            // ShouldUseSourceProperty ranks it higher, so a configured name can
                            // end up filled from another nesting level or from a search content.
                            if (propertyNameMatches && ShouldUseSourceProperty(sourceProperties[sourcePropertyName!], hierarchyPropertyName, contentIssueProperty.TargetPropertyName, sourcePriority))
                            {
                                sourceProperties[sourcePropertyName!] =
                                    new PropertyDataPair.SourceProperty
                                    {
                                        SourcePropertyName = hierarchyPropertyName,
                                        SourceValue = property.Value,
                                        OwnerContent = sourceOwnerContent,
                                        SourcePriority = sourcePriority
                                    };

                                // In content manipulation scans a rich-text source also gets a
                                // pair of its own, with no target, besides taking part in this
                                // level's pair.
                                if (property.Value is XhtmlString && contentIssueProperty.ContentIssueType == ContentIssueType.ContentManipulation)
                                {
                                    yield return
                                        new PropertyDataPair
                                        {
                                            SourceProperties = [candidateSourceProperty]
                                        };
                                }
                            }

                            // The target is recorded with its full path, so a nested match reports
                            // a name like "Hero.Title" rather than "Title".
                            if (matchTargetProperty || matchHierarchyTargetProperty)
                            {
                                targetPropertyName = hierarchyPropertyName;
                                targetPropertyData = property;
                            }
                        }
                    }
                }
            }

            // Recursion passes the current dictionary, which the callee copies, and keeps the same
            // owner and priority, since nested blocks belong to the content being walked.
            if (property.Value is IContentData content)
            {
                var pairs = GetPropertyDataPairs(content, contentIssueProperty, hierarchyPropertyName, sourceProperties, sourceOwnerContent, sourcePriority);
                foreach (var propertyDataPair in pairs)
                {
                    yield return propertyDataPair;
                }
            }

            // A list that was itself matched as the top-level target is not descended into.
            if (property.Value is IList list && !matchTargetProperty)
            {
                for (var i = 0; i < list.Count; i++)
                {
                    var item = list[i] as IContentData;
                    if (item != null)
                    {
                        var itemHierarchyPropertyName = ToHierarchyPropertyName($"{property.Name}[{i}]", parentSourcePropertyName);
                        var pairs = GetPropertyDataPairs(item, contentIssueProperty, itemHierarchyPropertyName, sourceProperties, sourceOwnerContent, sourcePriority);
                        foreach (var propertyDataPair in pairs)
                        {
                            yield return propertyDataPair;
                        }
                    }
                }
            }

            // Content area entries are indexed by their position in Items, giving paths like
            // "MainArea[0].Heading". Shared block entries are skipped because LoadInlineBlock
            // returns null for them.
            if (property.Value is ContentArea contentArea)
            {
                for (var i = 0; i < contentArea.Items.Count; i++)
                {
                    var inlineBlock = LoadInlineBlock(contentArea.Items[i]);
                    if (inlineBlock is not null)
                    {
                        var pairs = GetPropertyDataPairs(inlineBlock, contentIssueProperty, ToHierarchyPropertyName($"{property.Name}[{i}]", parentSourcePropertyName), sourceProperties, sourceOwnerContent, sourcePriority);
                        foreach (var propertyDataPair in pairs)
                        {
                            yield return propertyDataPair;
                        }
                    }
                }
            }

            // A single item keeps the property's own path with no index, matching how
            // GetPropertyData reads it.
            if (property.Value is ContentAreaItem contentAreaItem)
            {
                var inlineBlock = LoadInlineBlock(contentAreaItem);
                if (inlineBlock is not null)
                {
                    var pairs = GetPropertyDataPairs(inlineBlock, contentIssueProperty, hierarchyPropertyName, sourceProperties, sourceOwnerContent, sourcePriority);
                    foreach (var propertyDataPair in pairs)
                    {
                        yield return propertyDataPair;
                    }
                }
            }
        }

        // In content manipulation scans, a level counts as holding the target when it is the top
        // level or when its path, with indexes ignored, is a prefix of the configured target. Such
        // a level yields a pair even when it found no target property, leaving TargetPropertyData
        // null and the configured name in place.
        var targetIsWithinParentStructure = contentIssueProperty.ContentIssueType == ContentIssueType.ContentManipulation &&
            contentIssueProperty.TargetPropertyName is not null &&
            IsTargetWithin(contentIssueProperty.TargetPropertyName, parentSourcePropertyName);

        // A pair needs a target, found or implied as above, and either at least one chosen source
        // or an issue type that accepts page content as source. Only non-null sources are copied,
        // in the order the dictionary enumerates them.
        if ((contentIssueProperty.ContentIssueType.SupportPageContentAsSource() || sourceProperties.Any(x => x.Value is not null)) && (targetPropertyData is not null || targetIsWithinParentStructure))
        {
            var propertyDataPair = new PropertyDataPair
            {
                SourceProperties = new List<PropertyDataPair.SourceProperty>(),
                TargetPropertyName = targetPropertyName,
                TargetPropertyData = targetPropertyData
            };

            foreach (var sourceProperty in sourceProperties)
            {
                if (sourceProperty.Value is not null)
                {
                    propertyDataPair.SourceProperties.Add(sourceProperty.Value);
                }
            }

            yield return propertyDataPair;
        }
    }

    /// <summary>
    /// Tries the bare property name first and then the full path. sourcePropertyName returns
    /// whichever key matched, or the full path when neither did.
    /// </summary>
    private static bool TryGetMatchedSourceProperty(Dictionary<string, PropertyDataPair.SourceProperty?> sourceProperties, string propertyName, string hierarchyPropertyName, out string sourcePropertyName)
    {
        sourcePropertyName = propertyName;

        if (sourceProperties.ContainsKey(propertyName))
        {
            return true;
        }

        sourcePropertyName = hierarchyPropertyName;
        return sourceProperties.ContainsKey(hierarchyPropertyName);
    }

    /// <summary>
    /// Ranks a candidate source against the current choice for the same configured name. An empty
    /// slot always takes the candidate; after that, higher priority wins, then the path sharing
    /// more leading segments with the target, then the deeper path. A full tie keeps the current
    /// one, so the first property found stays. Example with target "Hero.Title" at equal priority:
    /// candidate "Hero.Intro" shares one segment against zero for current "Intro", so it wins.
    /// "Blocks[0].Intro" against "Intro" ties at zero and wins on depth 2 over 1.
    /// </summary>
    private static bool ShouldUseSourceProperty(PropertyDataPair.SourceProperty? currentSourceProperty, string candidateSourcePropertyName, string? targetPropertyName, int candidateSourcePriority)
    {
        if (currentSourceProperty == null)
        {
            return true;
        }

        if (candidateSourcePriority != currentSourceProperty.SourcePriority)
        {
            return candidateSourcePriority > currentSourceProperty.SourcePriority;
        }

        var candidateSharedPathDepth = GetSharedPathDepth(candidateSourcePropertyName, targetPropertyName);
        var currentSharedPathDepth = GetSharedPathDepth(currentSourceProperty.SourcePropertyName, targetPropertyName);

        if (candidateSharedPathDepth != currentSharedPathDepth)
        {
            return candidateSharedPathDepth > currentSharedPathDepth;
        }

        return GetPathDepth(candidateSourcePropertyName) > GetPathDepth(currentSourceProperty.SourcePropertyName);
    }

    /// <summary>
    /// Counts leading dotted segments that are equal in source and target once indexes are
    /// stripped, stopping at the first difference. Example: "Blocks[2].Items[0].Text" and
    /// "Blocks[0].Items[1].Title" share 2, so sibling list items count as near. An empty or blank
    /// target gives 0.
    /// </summary>
    private static int GetSharedPathDepth(string sourcePropertyName, string? targetPropertyName)
    {
        if (string.IsNullOrWhiteSpace(targetPropertyName))
        {
            return 0;
        }

        var sourcePathSegments = sourcePropertyName.Split('.', StringSplitOptions.RemoveEmptyEntries);
        var targetPathSegments = targetPropertyName.Split('.', StringSplitOptions.RemoveEmptyEntries);
        var count = 0;

        for (var i = 0; i < Math.Min(sourcePathSegments.Length, targetPathSegments.Length); i++)
        {
            if (!string.Equals(RemoveIndexer(sourcePathSegments[i]), RemoveIndexer(targetPathSegments[i]), StringComparison.Ordinal))
            {
                break;
            }

            count++;
        }

        return count;
    }

    /// <summary>
    /// Returns true at the top level, where parentPropertyName is null. Otherwise the target, with
    /// indexes stripped, must begin with the parent path plus a dot. Example: parent "Blocks[0]"
    /// with target "Blocks.Text" gives true, while parent "Block" does not match "Blocks.Text"
    /// because of the required dot.
    /// </summary>
    internal static bool IsTargetWithin(string targetPropertyName, string? parentPropertyName)
    {
        return parentPropertyName is null ||
            RemoveIndexer(targetPropertyName).StartsWith(RemoveIndexer(parentPropertyName) + ".", StringComparison.Ordinal);
    }

    /// <summary>
    /// Strips every [n], not only the last one as GetPropertyData does.
    /// </summary>
    private static string RemoveIndexer(string propertyName)
    {
        return Regex.Replace(propertyName, @"\[\d+\]", string.Empty);
    }

    /// <summary>
    /// Empty segments are dropped, so "A..B" counts as 2.
    /// </summary>
    private static int GetPathDepth(string propertyName)
    {
        return propertyName.Split('.', StringSplitOptions.RemoveEmptyEntries).Length;
    }

    /// <summary>
    /// Entry point of the page-structure scan. Sources come first from the explicit
    /// sourceSearchContents or, when the target is a block other than the container (compared by
    /// content link ID only), from the container alone. These get priorities 1 to N in list order,
    /// and the target's own properties get N + 1, so they beat every search content. Example: two
    /// search contents get priorities 1 and 2, and the target gets 3. With neither, the walk starts
    /// with no inherited sources at priority 1.
    /// </summary>
    private IEnumerable<PropertyDataPair> GetPropertyDataPairs(IContent container, IContent targetContent, ContentIssueProperty contentIssueProperty, IEnumerable<IContent>? sourceSearchContents = null)
    {
        var pairs = new List<PropertyDataPair>();

        var includeContainerAsSourceAndResolveOwners =
            targetContent is BlockData &&
            targetContent.ContentLink.ID != container.ContentLink.ID;

        // The explicit list is materialised once because it is read both for the source search and
        // for the priority count.
        var explicitSourceSearchContents = sourceSearchContents?.ToList();

        var implicitNearestSourceSearchContents = includeContainerAsSourceAndResolveOwners
            ? new List<IContent> { container }
            : null;

        var inheritedSourceProperties = explicitSourceSearchContents != null
            ? GetSourceProperties(explicitSourceSearchContents, contentIssueProperty, targetContent)
            : includeContainerAsSourceAndResolveOwners
                ? GetSourceProperties(implicitNearestSourceSearchContents!, contentIssueProperty, targetContent)
                : null;

        var sourceSearchContentsOrderedByPriority = explicitSourceSearchContents ?? implicitNearestSourceSearchContents;
        var sourcePriority = (sourceSearchContentsOrderedByPriority?.Count ?? 0) + 1;

        // The lazy walk is materialised so owners can be set on every pair before they are
        // returned.
        pairs = GetPropertyDataPairs(targetContent, contentIssueProperty, inheritedSourceProperties: inheritedSourceProperties, sourceOwnerContent: targetContent, sourcePriority: sourcePriority).ToList();

        foreach (var pair in pairs)
        {
            pair.OwnerContent = GetOwnerContentForPropertyDataPair(pair, container, targetContent, contentIssueProperty);
        }

        return pairs;
    }

    /// <summary>
    /// Fills a single shared dictionary by searching each content in list order with priority i +
    /// 1, so later entries outrank earlier ones. Each search is handed the next content in the
    /// list, which limits its descent into nested values to branches leading there; the last entry
    /// is searched in full. A content with the target's ID is skipped but still counts in the
    /// numbering.
    /// </summary>
    private Dictionary<string, PropertyDataPair.SourceProperty?> GetSourceProperties(IEnumerable<IContent> sourceSearchContents, ContentIssueProperty contentIssueProperty, IContent targetContent)
    {
        var sourceProperties = contentIssueProperty.SourcePropertyNames.ToDictionary(x => x, _ => (PropertyDataPair.SourceProperty?)null);

        var sourceSearchContentsOrderedByPriority = sourceSearchContents.ToList();

        for (var i = 0; i < sourceSearchContentsOrderedByPriority.Count; i++)
        {
            var sourceSearchContent = sourceSearchContentsOrderedByPriority[i];
            if (sourceSearchContent.ContentLink.ID != targetContent.ContentLink.ID)
            {
                var nextContent = i + 1 < sourceSearchContentsOrderedByPriority.Count ? sourceSearchContentsOrderedByPriority[i + 1] : null;
                FindSourceProperties(sourceSearchContent, sourceProperties, sourceSearchContent, contentIssueProperty.TargetPropertyName, i + 1, nextContent);
            }
        }

        return sourceProperties;
    }

    /// <summary>
    /// Collects sources like the structure walk but changes the one dictionary in place, so choices
    /// build up across all contents and depths. ownerContent stays the searched content even for
    /// values found in nested blocks. Every property at the current level is checked for a match,
    /// and IsOnSourceSearchPath limits only the descent into nested values.
    /// </summary>
    private void FindSourceProperties(IContentData contentData, Dictionary<string, PropertyDataPair.SourceProperty?> sourceProperties, IContent ownerContent, string? targetPropertyName, int sourcePriority, IContent? nextContent = null, string? parentPropertyName = null)
    {
        foreach (var property in contentData.Property)
        {
            var hierarchyPropertyName = ToHierarchyPropertyName(property.Name, parentPropertyName);
            if (TryGetMatchedSourceProperty(sourceProperties, property.Name, hierarchyPropertyName, out var sourcePropertyName) &&
                ShouldUseSourceProperty(sourceProperties[sourcePropertyName], hierarchyPropertyName, targetPropertyName, sourcePriority))
            {
                sourceProperties[sourcePropertyName] =
                    new PropertyDataPair.SourceProperty
                    {
                        SourcePropertyName = hierarchyPropertyName,
                        SourceValue = property.Value,
                        OwnerContent = ownerContent,
                        SourcePriority = sourcePriority
                    };
            }

            if (property.Value is IContentData content && IsOnSourceSearchPath(property.Value, nextContent))
            {
                FindSourceProperties(content, sourceProperties, ownerContent, targetPropertyName, sourcePriority, nextContent, hierarchyPropertyName);
            }

            if (property.Value is IList list && IsOnSourceSearchPath(property.Value, nextContent))
            {
                for (var i = 0; i < list.Count; i++)
                {
                    var item = list[i] as IContentData;
                    if (item != null)
                    {
                        FindSourceProperties(item, sourceProperties, ownerContent, targetPropertyName, sourcePriority, nextContent, ToHierarchyPropertyName($"{property.Name}[{i}]", parentPropertyName));
                    }
                }
            }

            if (property.Value is ContentArea contentArea && IsOnSourceSearchPath(property.Value, nextContent))
            {
                for (var i = 0; i < contentArea.Items.Count; i++)
                {
                    var inlineBlock = LoadInlineBlock(contentArea.Items[i]);
                    if (inlineBlock is not null)
                    {
                        FindSourceProperties(inlineBlock, sourceProperties, ownerContent, targetPropertyName, sourcePriority, nextContent, ToHierarchyPropertyName($"{property.Name}[{i}]", parentPropertyName));
                    }
                }
            }

            if (property.Value is ContentAreaItem contentAreaItem && IsOnSourceSearchPath(property.Value, nextContent))
            {
                var inlineBlock = LoadInlineBlock(contentAreaItem);
                if (inlineBlock is not null)
                {
                    FindSourceProperties(inlineBlock, sourceProperties, ownerContent, targetPropertyName, sourcePriority, nextContent, hierarchyPropertyName);
                }
            }
        }
    }

    /// <summary>
    /// Returns null for shared block references and for items with neither an inline block nor a
    /// reference, so only inline blocks are loaded and walked.
    /// </summary>
    private static IContentData? LoadInlineBlock(ContentAreaItem item)
    {
        if (IsSharedBlock(item))
        {
            return null;
        }

        return item.InlineBlock is null ? null : item.LoadContent();
    }

    private static bool IsSharedBlock(ContentAreaItem item)
    {
        return item.InlineBlock is null && !ContentReference.IsNullOrEmpty(item.ContentLink);
    }

    /// <summary>
    /// Decides whether value leads to nextContent, comparing references without version or work ID;
    /// a null nextContent means no limit. Block data is searched through its properties, lists and
    /// content areas through their items, and inline items through their loaded content. Any other
    /// value, null included, gives false. IContent is tested before IContentData, so a referenced
    /// content that is not the next one ends the search instead of being searched inside.
    /// </summary>
    private static bool IsOnSourceSearchPath(object value, IContent? nextContent)
    {
        if (nextContent is null)
        {
            return true;
        }

        var targetContentLink = nextContent.ContentLink.ToReferenceWithoutVersion();

        switch (value)
        {
            case ContentReference contentReference:
                return contentReference.ToReferenceWithoutVersion().CompareToIgnoreWorkID(targetContentLink);
            case IContent content:
                return content.ContentLink.ToReferenceWithoutVersion().CompareToIgnoreWorkID(targetContentLink);
            case IContentData contentData:
                return contentData.Property.Any(property => IsOnSourceSearchPath(property.Value, nextContent));
            case IList list:
                return list.Cast<object>().Any(item => IsOnSourceSearchPath(item, nextContent));
            case ContentArea contentArea:
                return contentArea.Items.Any(item => IsOnSourceSearchPath(item, nextContent));
            case ContentAreaItem contentAreaItem:
                return IsSharedBlock(contentAreaItem)
                    ? contentAreaItem.ContentLink.ToReferenceWithoutVersion().CompareToIgnoreWorkID(targetContentLink)
                    : IsOnSourceSearchPath(contentAreaItem.LoadContent(), nextContent);
        }

        return false;
    }

    /// <summary>
    /// The first source that carries an owner decides. When none has one, issue types that accept
    /// page content as source fall back to the container, and all others fall back to the target.
    /// </summary>
    private static IContent GetOwnerContentForPropertyDataPair(PropertyDataPair propertyDataPair, IContent container, IContent targetContent, ContentIssueProperty contentIssueProperty)
    {
        return propertyDataPair.SourceProperties.Select(x => x.OwnerContent!).FirstOrDefault(x => x is not null) ??
            (contentIssueProperty.ContentIssueType.SupportPageContentAsSource() ? container : targetContent);
    }

    /// <summary>
    /// FAQ targets accept any property type that one of the issue's FAQ converters supports; every
    /// other issue type needs a string property.
    /// </summary>
    private bool IsTargetPropertyTypeMatch(PropertyData propertyData, ContentIssueProperty contentIssueProperty)
    {
        if (contentIssueProperty.ContentIssueType == ContentIssueType.Faq)
        {
            return contentIssueProperty.FaqModelConverters.Any(x => x.SupportsPropertyType(propertyData.PropertyValueType));
        }
        else
        {
            return propertyData.PropertyValueType == typeof(string);
        }
    }

    /// <summary>
    /// Follows a plain dotted path with no index support, stepping into block values. Only a
    /// non-block value at the last segment is returned, so a null path, a missing property or a
    /// block-valued last segment gives null.
    /// </summary>
    private PropertyData? GetNestedPropertyData(IContentData contentData, string? propertyPath)
    {
        var pathSegments = propertyPath?.Split('.') ?? Array.Empty<string>();
        var currentProperty = contentData.Property;

        for (int i = 0; i < pathSegments.Length; i++)
        {
            var propertyName = pathSegments[i];
            var property = currentProperty[propertyName];

            if (property == null)
                return null;

            if (property.Value is IContentData nextDataItem)
            {
                currentProperty = nextDataItem.Property;
            }
            else if (i == pathSegments.Length - 1)
            {
                return property;
            }
            else
            {
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// When the configured target path passes through a block list, one pair is yielded per list
    /// item, with the indexes filled in. An empty or absent block list yields no pair at all. Any
    /// other target gets the single pair from the plain path lookup.
    /// </summary>
    private IEnumerable<PropertyDataPair> GetPropertyDataPairsForPropertyConfiguration(IContent content, ContentIssueProperty contentIssueProperty)
    {
        var listItemTargetPropertyNames = new List<string>();
        if (!string.IsNullOrEmpty(contentIssueProperty.TargetPropertyName) &&
            ExpandListItemPropertyNames(content, contentIssueProperty.TargetPropertyName.Split('.'), 0, null, listItemTargetPropertyNames))
        {
            foreach (var listItemTargetPropertyName in listItemTargetPropertyNames)
            {
                yield return GetPropertyDataPairForListItem(content, contentIssueProperty, listItemTargetPropertyName);
            }
        }
        else
        {
            yield return GetPropertyDataPairForPropertyConfiguration(content, contentIssueProperty);
        }
    }

    /// <summary>
    /// Recursively builds the indexed paths for the target and appends them to propertyNames.
    /// Returns true when the path crosses a list or reaches a missing block list, and false when it
    /// reaches the last segment through blocks only. Example: "Faqs.Answer" with a two-item list
    /// gives "Faqs[0].Answer" and "Faqs[1].Answer". Nested lists multiply, as in
    /// "Sections[1].Items[0].Text".
    /// </summary>
    private static bool ExpandListItemPropertyNames(IContentData contentData, string[] pathSegments, int segmentIndex, string? parentPropertyName, List<string> propertyNames)
    {
        var currentPropertyName = ToHierarchyPropertyName(pathSegments[segmentIndex], parentPropertyName);
        if (segmentIndex == pathSegments.Length - 1)
        {
            propertyNames.Add(currentPropertyName);
            return false;
        }

        var currentValue = contentData.Property[pathSegments[segmentIndex]]?.Value;

        if (currentValue is IContentData nextContentData)
        {
            return ExpandListItemPropertyNames(nextContentData, pathSegments, segmentIndex + 1, currentPropertyName, propertyNames);
        }

        if (currentValue is IList list)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i] is IContentData item)
                {
                    // The items' return values are ignored, because once a list is crossed the
                    // whole path counts as expanded.
                    ExpandListItemPropertyNames(item, pathSegments, segmentIndex + 1, $"{currentPropertyName}[{i}]", propertyNames);
                }
            }

            return true;
        }

        // A missing content list does not expose the concrete block type to GetPropertyData, which otherwise bails out before resolving the nested target property.
        return currentValue is null && IsBlockListProperty(contentData, pathSegments[segmentIndex]);
    }

    /// <summary>
    /// Looks up the CLR property of that name on the content's runtime type and checks whether its
    /// collection element type, from GetFirstGenericArgumentTypeOfCollection, is content data.
    /// </summary>
    private static bool IsBlockListProperty(IContentData contentData, string propertyName)
    {
        var itemType = contentData.GetType().GetProperty(propertyName)?.GetFirstGenericArgumentTypeOfCollection();
        return itemType is not null && typeof(IContentData).IsAssignableFrom(itemType);
    }

    /// <summary>
    /// Builds the pair for one expanded item path. The target is resolved with the index-aware
    /// GetPropertyData, and each source path is first rewritten to the same item. Sources whose
    /// path does not resolve are left out, while resolved ones are kept even when their value is
    /// null.
    /// </summary>
    private PropertyDataPair GetPropertyDataPairForListItem(IContent content, ContentIssueProperty contentIssueProperty, string listItemTargetPropertyName)
    {
        var propertyDataPair = new PropertyDataPair
        {
            SourceProperties = new List<PropertyDataPair.SourceProperty>(),
            TargetPropertyData = GetPropertyData(content, listItemTargetPropertyName),
            TargetPropertyName = listItemTargetPropertyName,
            OwnerContent = content
        };

        foreach (var sourcePropertyName in contentIssueProperty.SourcePropertyNames)
        {
            var listItemSourcePropertyName = ToListItemPropertyName(sourcePropertyName, contentIssueProperty.TargetPropertyName, listItemTargetPropertyName);
            var propertyData = GetPropertyData(content, listItemSourcePropertyName);
            if (propertyData is not null)
            {
                propertyDataPair.SourceProperties.Add(new PropertyDataPair.SourceProperty
                {
                    SourceValue = propertyData.Value,
                    SourcePropertyName = listItemSourcePropertyName,
                    OwnerContent = content
                });
            }
        }

        return propertyDataPair;
    }

    /// <summary>
    /// Copies the indexed segments of the item path onto the leading segments the source shares
    /// with the configured target, excluding each path's last segment, and stops at the first
    /// difference. Example: source "Faqs.Question", target "Faqs.Answer" and item path
    /// "Faqs[1].Answer" give "Faqs[1].Question", while a one-segment source such as "Title" stays
    /// as it is. The target name is non-null here because the caller only expands non-empty
    /// targets.
    /// </summary>
    private static string ToListItemPropertyName(string propertyName, string? targetPropertyName, string listItemTargetPropertyName)
    {
        var propertyNameSegments = propertyName.Split('.');
        var targetPathSegments = targetPropertyName!.Split('.');
        var listItemTargetPathSegments = listItemTargetPropertyName.Split('.');

        // Only the segments leading up to the target may contain item indexes.
        for (var i = 0; i < propertyNameSegments.Length - 1 && i < targetPathSegments.Length - 1; i++)
        {
            if (propertyNameSegments[i] != targetPathSegments[i])
            {
                break;
            }

            propertyNameSegments[i] = listItemTargetPathSegments[i];
        }

        return string.Join(".", propertyNameSegments);
    }

    /// <summary>
    /// Resolves the target and each source as plain paths with no indexes. Sources that do not
    /// resolve are skipped, and the rest keep their configured names.
    /// </summary>
    private PropertyDataPair GetPropertyDataPairForPropertyConfiguration(IContent content, ContentIssueProperty contentIssueProperty)
    {
        var targetPropertyData = GetNestedPropertyData(content, contentIssueProperty.TargetPropertyName);

        var sourceProperties = new List<PropertyDataPair.SourceProperty>();
        foreach (var sourcePropertyName in contentIssueProperty.SourcePropertyNames)
        {
            var sourcePropertyData = GetNestedPropertyData(content, sourcePropertyName);
            if (sourcePropertyData is not null)
            {
                sourceProperties.Add(new PropertyDataPair.SourceProperty
                {
                    SourceValue = sourcePropertyData.Value,
                    SourcePropertyName = sourcePropertyName,
                    OwnerContent = content
                });
            }
        }

        return new PropertyDataPair
        {
            SourceProperties = sourceProperties,
            TargetPropertyData = targetPropertyData,
            TargetPropertyName = contentIssueProperty.TargetPropertyName ?? string.Empty,
            OwnerContent = content
        };
    }

    /// <summary>
    /// Joins with a dot; a null or empty parent leaves the name unchanged, so top-level paths carry
    /// no prefix.
    /// </summary>
    private static string ToHierarchyPropertyName(string propertyName, string? parentPropertyName = null)
    {
        if (!string.IsNullOrEmpty(parentPropertyName))
        {
            return parentPropertyName + "." + propertyName;
        }

        return propertyName;
    }
}
