/*
 * Picks the FAQ converters that can handle a given CMS property. For any property other than a
 * content area, the result is at most one converter: the supporting converter with the lowest
 * Priority value. For a content area, every supporting converter is kept, in ascending Priority
 * order. That list is then narrowed by the property's AllowedTypes attribute, checked against each
 * converter's FaqType.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal class FaqModelConverterRegistry(IEnumerable<IFaqModelConverter> faqModelConverters)
{
    /// <summary>
    /// The injected sequence is copied once at construction, so every later lookup sees the same
    /// converter set.
    /// </summary>
    public IReadOnlyCollection<IFaqModelConverter> Converters { get; } = [.. faqModelConverters];

    /// <summary>
    /// Returns null when ResolveAll finds nothing.
    /// </summary>
    public IFaqModelConverter? Resolve(PropertyInfo propertyInfo) =>
        ResolveAll(propertyInfo).FirstOrDefault();

    public IReadOnlyList<IFaqModelConverter> ResolveAll(PropertyInfo propertyInfo)
    {
        // A property that is not a content area resolves to the first supporting converter by priority.
        if (propertyInfo.PropertyType != typeof(ContentArea))
        {
            IFaqModelConverter? matchingContainerConverter = Converters
                .OrderBy(x => x.Priority)
                .FirstOrDefault(x =>
                    x.SupportsPropertyType(propertyInfo.PropertyType)
                );

            return matchingContainerConverter is not null
                ? [matchingContainerConverter]
                : [];
        }

        // OrderBy is stable, so converters with equal Priority keep their registration order.
        IReadOnlyList<IFaqModelConverter> blockConverters =
            Converters
                .Where(x => x.SupportsPropertyType(propertyInfo.PropertyType))
                .OrderBy(x => x.Priority)
                .ToList();

        IReadOnlyList<IFaqModelConverter> matchingConverters =
            GetMatchingConvertersByAllowedTypes(propertyInfo, blockConverters).ToList();

        if (matchingConverters.Count == 0)
        {
            return [];
        }

        return matchingConverters;
    }

    private static IEnumerable<IFaqModelConverter> GetMatchingConvertersByAllowedTypes(
        PropertyInfo propertyInfo,
        IEnumerable<IFaqModelConverter> blockConverters)
    {
        AllowedTypesAttribute? allowedTypesAttribute = propertyInfo.GetCustomAttribute<AllowedTypesAttribute>();

        if (allowedTypesAttribute is null)
        {
            return blockConverters;
        }

        return blockConverters.Where(x => IsAllowedByAttribute(x.FaqType, allowedTypesAttribute));
    }

    private static bool IsAllowedByAttribute(
        Type faqType,
        AllowedTypesAttribute allowedTypesAttribute)
    {
        // A restriction outranks an allowance. A converter whose FaqType derives from any
        // restricted type is rejected even if it also matches an allowed type.
        if (allowedTypesAttribute.RestrictedTypes?.Any(x => x.IsAssignableFrom(faqType)) == true)
        {
            return false;
        }

        // A missing or empty allowed list admits every type that was not restricted.
        return allowedTypesAttribute.AllowedTypes is null ||
               allowedTypesAttribute.AllowedTypes.Length == 0 ||
               allowedTypesAttribute.AllowedTypes.Any(x => x.IsAssignableFrom(faqType));
    }
}
