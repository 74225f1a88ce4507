/*
 * Builds, on first use, a cached set of every content property the AI assistant can fill or check,
 * then filters that set by issue kind on each Load call. ScanProperties resolves the marker
 * attribute types for each ContentIssueType and walks every registered content type in three
 * passes: top-level properties for all kinds, a recursive pass through local blocks and block
 * lists for non-FAQ kinds, and a recursive pass through local blocks for FAQ. It then scans
 * commerce catalog types found by the type scanner and the entries in
 * PropertyConfigurationRegistry, collecting everything into one HashSet. FAQ entries without a
 * model converter are dropped before the set is stored in a static field shared by every instance.
 */
using System.Reflection;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.PropertyConfigurations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.TypeScanner;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

internal class ContentIssuePropertyLoader : IContentIssuePropertyLoader
{
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly IAiAttributeTypesResolver _aiAttributeTypesResolver;
    /// <summary>
    /// Resolves the FAQ model converters for a property; an empty list means the property cannot be
    /// used as an FAQ target.
    /// </summary>
    private readonly FaqModelConverterRegistry _faqModelConverterRegistry;
    /// <summary>
    /// Used only to find commerce catalog types, which are handled outside the repository listing.
    /// </summary>
    private readonly ITypeScannerLookup _typeScannerLookup;

    public ContentIssuePropertyLoader(IContentTypeRepository contentTypeRepository,
        IAiAttributeTypesResolver aiAttributeTypesResolver,
        FaqModelConverterRegistry faqModelConverterRegistry,
        ITypeScannerLookup typeScannerLookup)
    {
        _contentTypeRepository = contentTypeRepository;
        _aiAttributeTypesResolver = aiAttributeTypesResolver;
        _faqModelConverterRegistry = faqModelConverterRegistry;
        _typeScannerLookup = typeScannerLookup;
    }

    /// <summary>
    /// Keeps only entries whose ContentIssueType is among the arguments, so a call with no
    /// arguments returns an empty list. The result is materialized, so callers get a snapshot
    /// rather than a live query over the shared cached set.
    /// </summary>
    public IEnumerable<ContentIssueProperty> Load(params ContentIssueType[] contentIssueTypes)
    {
        return GetPropertySettingByAttributes()
            .Where(x => contentIssueTypes.Contains(x.ContentIssueType))
            .ToList();
    }

    private HashSet<ContentIssueProperty> GetPropertySettingByAttributes()
    {
        // The first call runs the full scan and stores the result. Every later call, from any
        // instance, returns that same set, so content types registered afterwards are not seen for
        // the rest of the process.
        return _propertiesByAttributes ??= ScanProperties();

    }

    private HashSet<ContentIssueProperty> ScanProperties()
    {
        // Pairs each ContentIssueType with the attribute types that mark it. The query is
        // deferred, so each pass over aiAttributeTypes below calls the resolver again for every
        // enum value.
        IEnumerable<AiAttributeType> aiAttributeTypes = ((ContentIssueType[])Enum.GetValues(typeof(ContentIssueType)))
            .Select(contentIssueType => new AiAttributeType
            {
                ContentIssueType = contentIssueType,
                Types = _aiAttributeTypesResolver.ResolveByContentIssueType((int)contentIssueType)
            });

        // Because this is a set, entries found by several passes are kept once, but only when
        // ContentIssueProperty equality treats them as equal. For example, a top-level string
        // property is found both by the direct pass (scan type Attribute) and by the recursive
        // pass (scan type PropertyConfiguration).
        HashSet<ContentIssueProperty> contentIssueProperties = new HashSet<ContentIssueProperty>();

        foreach (EPiServer.DataAbstraction.ContentType contentType in _contentTypeRepository.List())
        {
            // Types without a CLR model have no properties to reflect over and are skipped.
            if (contentType.ModelType != null)
            {
                PropertyInfo[] properties = contentType.ModelType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

                foreach (PropertyInfo propertyInfo in properties)
                {
                    // Top-level pass: covers every issue kind, including FAQ, and also XhtmlString
                    // properties, using the bare property name as the target.
                    IEnumerable<ContentIssueProperty> contentIssuePropertySettings = GetContentIssueProperties(contentType, propertyInfo, aiAttributeTypes);

                    foreach (ContentIssueProperty contentIssuePropertySetting in contentIssuePropertySettings)
                    {
                        contentIssueProperties.Add(contentIssuePropertySetting);
                    }
                }

                // Recursive pass for non-FAQ kinds, which descends into local blocks and block
                // list items and builds dotted target paths.
                IEnumerable<ContentIssueProperty> recursiveProperties = GetContentIssueProperties(contentType, aiAttributeTypes);
                foreach (ContentIssueProperty recursiveProperty in recursiveProperties)
                {
                    contentIssueProperties.Add(recursiveProperty);
                }

                // FAQ pass into local blocks, which the top-level pass never looks inside.
                IEnumerable<ContentIssueProperty> nestedFaqProperties = GetNestedFaqContentIssueProperties(contentType, aiAttributeTypes);
                foreach (ContentIssueProperty nestedFaqProperty in nestedFaqProperties)
                {
                    contentIssueProperties.Add(nestedFaqProperty);
                }
            }
        }

        // Matches only types whose direct base type is in the commerce catalog namespace, so a
        // type deriving from a custom catalog base class is not picked up. The null check skips
        // types for which the repository has no content type. Catalog types get only the recursive
        // non-FAQ pass.
        foreach (Type catalogContentType in _typeScannerLookup.AllTypes.Where(x => x.BaseType?.FullName?.StartsWith("EPiServer.Commerce.Catalog.ContentTypes") == true))
        {
            EPiServer.DataAbstraction.ContentType contentType = _contentTypeRepository.Load(catalogContentType);
            if (contentType != null)
            {
                IEnumerable<ContentIssueProperty> recursiveProperties = GetContentIssueProperties(contentType, aiAttributeTypes);
                foreach (ContentIssueProperty recursiveProperty in recursiveProperties)
                {
                    contentIssueProperties.Add(recursiveProperty);
                }
            }
        }

        // Central settings apply without any marker on the model. An entry without an
        // AttributeType cannot be matched to an issue kind and is skipped.
        foreach (PropertyConfiguration propertyConfiguration in PropertyConfigurationRegistry.PropertyConfigurations)
        {
            if (propertyConfiguration.AttributeType != null)
            {
                IEnumerable<ContentIssueProperty> contentIssuePropertySettings = GetContentIssueProperties(propertyConfiguration, aiAttributeTypes);

                foreach (ContentIssueProperty contentIssuePropertySetting in contentIssuePropertySettings)
                {
                    contentIssueProperties.Add(contentIssuePropertySetting);
                }
            }
        }

        // The attribute passes already skip FAQ properties that have no converters. This step
        // therefore mostly drops configured FAQ entries whose target path could not be resolved or
        // has no converter.
        contentIssueProperties.RemoveWhere(x => x.ContentIssueType == ContentIssueType.Faq && x.FaqModelConverters.Count == 0);
        return contentIssueProperties;
    }

    /// <summary>
    /// Starts the non-FAQ recursion at the model root with an empty path, so top-level targets
    /// carry no prefix.
    /// </summary>
    private List<ContentIssueProperty> GetContentIssueProperties(EPiServer.DataAbstraction.ContentType contentType, IEnumerable<AiAttributeType> aiAttributeTypes)
    {
        List<string> paths = [];
        List<ContentIssueProperty> contentIssueProperties = [];

        if (contentType.ModelType != null)
        {
            FindContentIssuePropertiesRecursive(contentType.ModelType, contentType.ID, contentType.GUID, string.Empty, paths, contentIssueProperties, aiAttributeTypes);
        }

        return contentIssueProperties;
    }

    /// <summary>
    /// Starts the FAQ recursion at the model root with an empty path.
    /// </summary>
    private List<ContentIssueProperty> GetNestedFaqContentIssueProperties(EPiServer.DataAbstraction.ContentType contentType, IEnumerable<AiAttributeType> aiAttributeTypes)
    {
        List<ContentIssueProperty> contentIssueProperties = [];

        if (contentType.ModelType != null)
        {
            FindNestedFaqContentIssuePropertiesRecursive(contentType.ModelType, contentType.ID, contentType.GUID, string.Empty, contentIssueProperties, aiAttributeTypes);
        }

        return contentIssueProperties;
    }

    /// <summary>
    /// Walks the public instance properties of the given type and, below each local block property,
    /// those of the block type. It adds an FAQ entry for each marked non-block property that has
    /// converters. Target paths are dotted from the content root: for example, block property
    /// Teaser holding Faqs gives Teaser.Faqs. Source names are copied without a prefix. IsMediaData
    /// reflects the type being walked at that depth, not the content type.
    /// </summary>
    private void FindNestedFaqContentIssuePropertiesRecursive(Type type, int contentTypeId, Guid contentTypeGuid, string currentPath,
        List<ContentIssueProperty> contentIssueProperties, IEnumerable<AiAttributeType> aiAttributeTypes)
    {
        PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (PropertyInfo propertyInfo in properties)
        {
            string fullPath = string.IsNullOrEmpty(currentPath) ? propertyInfo.Name : $"{currentPath}.{propertyInfo.Name}";
            bool isBlockData = typeof(BlockData).IsAssignableFrom(propertyInfo.PropertyType);

            foreach (AiAttributeType aiAttributeType in aiAttributeTypes.Where(x => x.ContentIssueType == ContentIssueType.Faq))
            {
                foreach (Type attributeType in aiAttributeType.Types)
                {
                    // Block properties are never targets themselves; they are only descended into.
                    // Each matching attribute type adds its own entry, so a property with two FAQ
                    // markers yields two entries.
                    if (!isBlockData && propertyInfo.GetCustomAttribute(attributeType) is AiAssistantAttribute aiAttributeAttribute)
                    {
                        IReadOnlyList<IFaqModelConverter> converters = _faqModelConverterRegistry.ResolveAll(propertyInfo);
                        if (converters.Count == 0)
                        {
                            continue;
                        }

                        contentIssueProperties.Add(new ContentIssueProperty(contentTypeId, contentTypeGuid)
                        {
                            SourcePropertyNames = aiAttributeAttribute.SourcePropertyNames?.Distinct() ?? [],
                            TargetPropertyName = fullPath,
                            Language = aiAttributeAttribute.Language,
                            IsMediaData = typeof(MediaData).IsAssignableFrom(type),
                            ContentIssueType = ContentIssueType.Faq,
                            SourcePropertyCombinationType = aiAttributeAttribute.SourcePropertyCombinationType,
                            ContentIssueScanType = ContentIssueScanType.Attribute,
                            FaqModelConverters = converters
                        });
                    }
                }
            }

            if (isBlockData)
            {
                FindNestedFaqContentIssuePropertiesRecursive(propertyInfo.PropertyType, contentTypeId, contentTypeGuid, fullPath, contentIssueProperties, aiAttributeTypes);
            }
        }
    }

    /// <summary>
    /// Non-FAQ counterpart that also follows collections of blocks. listItemTypes holds the item
    /// types already entered on the current branch. This stops a block list from recursing forever
    /// when its item type contains, at any depth, a list of the same type.
    /// </summary>
    private void FindContentIssuePropertiesRecursive(Type type, int contentTypeId, Guid contentTypeGuid, string currentPath, List<string> paths,
        List<ContentIssueProperty> contentIssueProperties, IEnumerable<AiAttributeType> aiAttributeTypes, HashSet<Type>? listItemTypes = null)
    {
        if (listItemTypes == null)
        {
            listItemTypes = [];
        }

        PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (PropertyInfo propertyInfo in properties)
        {
            string fullPath = string.IsNullOrEmpty(currentPath) ? propertyInfo.Name : $"{currentPath}.{propertyInfo.Name}";
            bool isBlockData = typeof(BlockData).IsAssignableFrom(propertyInfo.PropertyType);

            foreach (AiAttributeType aiAttributeType in aiAttributeTypes.Where(x => x.ContentIssueType != ContentIssueType.Faq))
            {
                foreach (Type attributeType in aiAttributeType.Types)
                {
                    // Only string properties can be text targets here. Source names are prefixed
                    // with the current path so they resolve from the content root; for example, at
                    // path Teaser a source named Heading becomes Teaser.Heading.
                    if (!isBlockData && propertyInfo.PropertyType == typeof(string) && propertyInfo.GetCustomAttribute(attributeType) is AiAssistantAttribute aiAttributeAttribute)
                    {
                        paths.Add(fullPath);
                        contentIssueProperties.Add(new ContentIssueProperty(contentTypeId, contentTypeGuid)
                        {
                            SourcePropertyNames = aiAttributeAttribute.SourcePropertyNames?.Distinct().Select(x => string.IsNullOrEmpty(currentPath) ? x : $"{currentPath}.{x}") ?? [],
                            TargetPropertyName = fullPath,
                            Language = aiAttributeAttribute.Language,
                            IsMediaData = typeof(MediaData).IsAssignableFrom(type),
                            ContentIssueType = aiAttributeType.ContentIssueType,
                            SourcePropertyCombinationType = aiAttributeAttribute.SourcePropertyCombinationType,
                            ContentIssueScanType = ContentIssueScanType.PropertyConfiguration
                        });
                    }
                }
            }

            if (isBlockData)
            {
                // Local blocks share the same listItemTypes set, so a list item type already
                // entered higher up stays blocked inside the block.
                FindContentIssuePropertiesRecursive(
                    propertyInfo.PropertyType,
                    contentTypeId,
                    contentTypeGuid,
                    fullPath,
                    paths,
                    contentIssueProperties,
                    aiAttributeTypes,
                    listItemTypes);
            }

            // Block list items are scanned under the collection's path with no index, so all items
            // share one target, such as Slides.AltText.
            Type? itemType = propertyInfo.GetFirstGenericArgumentTypeOfCollection();
            if (itemType != null
                && typeof(BlockData).IsAssignableFrom(itemType)
                && listItemTypes.Contains(itemType) == false)
            {
                Type itemTypeFixed = itemType;
                int contentTypeIdFixed = contentTypeId;
                Guid contentTypeGuidFixed = contentTypeGuid;
                string fullPathFixed = fullPath;
                List<string> pathsFixed = paths;
                List<ContentIssueProperty> contentIssuePropertiesFixed = contentIssueProperties;
                // Inside list items only alt-text markers are honoured, and this filter carries
                // down into any deeper blocks and lists.
                IEnumerable<AiAttributeType> aiAttributeTypesFixed = aiAttributeTypes
                    .Where(x => x.ContentIssueType == ContentIssueType.AltText);
                // This is a fresh copy rather than the shared set, so the item type is blocked
                // only on this branch and a sibling property listing the same type is still
                // scanned.
                HashSet<Type> listItemTypesFixed = [];

                foreach (Type listItemType in listItemTypes)
                {
                    listItemTypesFixed.Add(listItemType);
                }

                listItemTypesFixed.Add(itemType);

                FindContentIssuePropertiesRecursive(
                    itemTypeFixed,
                    contentTypeIdFixed,
                    contentTypeGuidFixed,
                    fullPathFixed,
                    pathsFixed,
                    contentIssuePropertiesFixed,
                    aiAttributeTypesFixed,
                    listItemTypesFixed);
            }
        }
    }

    /// <summary>
    /// Checks one top-level property. An XhtmlString property yields an entry with only its own
    /// name as source and every other field left at its default. A marked property then yields one
    /// entry per matching attribute type. FAQ needs at least one converter for the property, and
    /// other kinds need a string property; if the requirement is not met, that attribute type is
    /// skipped.
    /// </summary>
    private IEnumerable<ContentIssueProperty> GetContentIssueProperties(EPiServer.DataAbstraction.ContentType contentType, PropertyInfo propertyInfo, IEnumerable<AiAttributeType> aiAttributeTypes)
    {
        if (IsXhtmlString(propertyInfo))
        {
            yield return new ContentIssueProperty(contentType.ID, contentType.GUID)
            {
                SourcePropertyNames = new[] { propertyInfo.Name }
            };
        }

        // Here IsMediaData comes from the content type's model, unlike the recursive passes, which
        // use the type being walked.
        bool isMediaData = typeof(MediaData).IsAssignableFrom(contentType.ModelType);
        foreach (AiAttributeType aiAttributeType in aiAttributeTypes)
        {
            foreach (Type aiAttributeTypeType in aiAttributeType.Types)
            {
                if (propertyInfo.GetCustomAttribute(aiAttributeTypeType) is AiAssistantAttribute aiAttributeAttribute)
                {
                    IReadOnlyList<IFaqModelConverter> converters = [];
                    if (aiAttributeType.ContentIssueType == ContentIssueType.Faq)
                    {
                        converters = _faqModelConverterRegistry.ResolveAll(propertyInfo);
                        if (converters.Count == 0)
                        {
                            continue;
                        }
                    }
                    else if (propertyInfo.PropertyType != typeof(string))
                    {
                        continue;
                    }

                    yield return new ContentIssueProperty(contentType.ID, contentType.GUID)
                    {
                        SourcePropertyNames = aiAttributeAttribute.SourcePropertyNames?.Distinct() ?? [],
                        TargetPropertyName = propertyInfo.Name,
                        Language = aiAttributeAttribute.Language,
                        IsMediaData = isMediaData,
                        ContentIssueType = aiAttributeType.ContentIssueType,
                        SourcePropertyCombinationType = aiAttributeAttribute.SourcePropertyCombinationType,
                        ContentIssueScanType = ContentIssueScanType.Attribute,
                        FaqModelConverters = converters
                    };
                }
            }
        }
    }

    /// <summary>
    /// Turns one central setting into an entry for each issue kind whose resolved attribute types
    /// include the configured AttributeType exactly; a subclass does not match. Unlike the
    /// attribute passes, non-FAQ entries get no string-type check. FAQ entries keep an empty
    /// converter list when the target cannot be resolved, and the scan removes them later.
    /// </summary>
    private IEnumerable<ContentIssueProperty> GetContentIssueProperties(PropertyConfiguration propertyConfiguration, IEnumerable<AiAttributeType> aiAttributeTypes)
    {
        foreach (AiAttributeType aiAttributeType in aiAttributeTypes)
        {
            foreach (Type aiAttributeTypeType in aiAttributeType.Types)
            {
                if (aiAttributeTypeType == propertyConfiguration.AttributeType)
                {
                    IReadOnlyList<IFaqModelConverter> converters = [];
                    if (aiAttributeType.ContentIssueType == ContentIssueType.Faq)
                    {
                        // The target name may be a dotted path into blocks, so it is resolved
                        // segment by segment from the model type.
                        PropertyInfo? propertyInfo = GetPropertyInfo(propertyConfiguration.ModelType, propertyConfiguration.TargetPropertyName);
                        if (propertyInfo != null)
                        {
                            converters = _faqModelConverterRegistry.ResolveAll(propertyInfo);
                        }
                    }

                    yield return new ContentIssueProperty(propertyConfiguration.ContentTypeId, propertyConfiguration.ContentTypeGuid)
                    {
                        SourcePropertyNames = propertyConfiguration.SourcePropertyNames.Distinct(),
                        TargetPropertyName = propertyConfiguration.TargetPropertyName,
                        Language = propertyConfiguration.Language,
                        IsMediaData = propertyConfiguration.IsMediaData,
                        ContentIssueType = aiAttributeType.ContentIssueType,
                        SourcePropertyCombinationType = propertyConfiguration.SourcePropertyCombinationType,
                        ContentIssueScanType = ContentIssueScanType.PropertyConfiguration,
                        FaqModelConverters = converters
                    };
                }
            }
        }
    }

    /// <summary>
    /// Follows a dotted path through property types. For example, Teaser.Faqs finds Teaser on
    /// modelType, then Faqs on Teaser's type, and returns the last PropertyInfo. A null model, a
    /// blank path or any missing segment gives null.
    /// </summary>
    private static PropertyInfo? GetPropertyInfo(Type? modelType, string propertyPath)
    {
        if (modelType == null || string.IsNullOrWhiteSpace(propertyPath))
        {
            return null;
        }

        PropertyInfo? propertyInfo = null;
        Type currentType = modelType;
        foreach (string segment in propertyPath.Split('.'))
        {
            propertyInfo = currentType.GetProperty(segment, BindingFlags.Instance | BindingFlags.Public);
            if (propertyInfo == null)
            {
                return null;
            }

            currentType = propertyInfo.PropertyType;
        }

        return propertyInfo;
    }

    private bool IsXhtmlString(PropertyInfo propertyInfo)
    {
        return propertyInfo.PropertyType == typeof(XhtmlString);
    }

    /// <summary>
    /// Pairs an issue kind with the attribute classes the resolver maps to it.
    /// </summary>
    private class AiAttributeType
    {
        public ContentIssueType ContentIssueType { get; set; }
        public IEnumerable<Type> Types { get; set; } = [];
    }

    /// <summary>
    /// Static, so the scan result is shared by all instances and lasts for the whole process; it
    /// stays null until the first Load.
    /// </summary>
    private static HashSet<ContentIssueProperty>? _propertiesByAttributes;
}
