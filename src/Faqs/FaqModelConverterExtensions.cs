/*
 * Decides how FAQ items are read from and written to a content property that holds either a typed
 * list or a ContentArea of blocks. Reading a ContentArea matches each item against all converters,
 * while a list is read through its single converter. Writing builds a list directly, or passes a
 * ContentArea save to FaqContentAreaWriter, either published or as a draft.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal static class FaqModelConverterExtensions
{
    public const string DefaultFaqBlockName = "FAQ";

    /// <summary>
    /// A property fits when it can hold the converter's IList&lt;TFaq&gt;, or when it is a
    /// ContentArea and the FAQ type derives from BlockData.
    /// </summary>
    public static bool SupportsPropertyType(this IFaqModelConverter converter, Type propertyType) =>
        converter.FaqListType.IsAssignableFrom(propertyType)
        || propertyType == typeof(ContentArea) && typeof(BlockData).IsAssignableFrom(converter.FaqType);

    public static bool HasSameFaqContainerKind(this IFaqModelConverter converter, object first, object second)
    {
        var firstKind = GetFaqContainerKind(converter, first);
        var secondKind = GetFaqContainerKind(converter, second);

        // Two nulls count as the same kind. A value that is neither a ContentArea nor the
        // converter's list type makes the result false.
        return firstKind != FaqContainerKind.Unsupported && firstKind == secondKind;
    }

    public static IEnumerable<IFaq> GetFaqsFromPropertyValue(this IFaqModelConverter converter, object value)
    {
        if (value is ContentArea contentArea)
        {
            // Items that resolve to no IFaq are dropped by OfType, so the result can be shorter
            // than the area.
            return contentArea.Items.Select(x => x.GetFaqFromContentAreaItem()).OfType<IFaq>();
        }

        if (converter.FaqListType.IsInstanceOfType(value) && value is System.Collections.IEnumerable faqs)
        {
            return faqs.OfType<IFaq>();
        }

        return Array.Empty<IFaq>();
    }

    public static IEnumerable<FaqModel> ConvertToModels(this IReadOnlyList<IFaqModelConverter> converters, object value)
    {
        if (value is ContentArea contentArea)
        {
            foreach (var contentAreaItem in contentArea.Items)
            {
                var faq = contentAreaItem.GetFaqFromContentAreaItem();
                if (faq == null) continue;

                // The first converter whose FaqType matches wins, so converter order matters when
                // types overlap. Items with no match are skipped silently.
                var converter = converters.FirstOrDefault(x => x.FaqType.IsInstanceOfType(faq));
                if (converter == null) continue;

                yield return converter.ConvertToModel(faq);
            }
            yield break;
        }

        // Single throws unless exactly one converter is given, so values that are not a
        // ContentArea need a list with one converter.
        var singleConverter = converters.Single();
        foreach (var faq in singleConverter.GetFaqsFromPropertyValue(value))
        {
            yield return singleConverter.ConvertToModel(faq);
        }
    }

    public static object ConvertFromModels(this IReadOnlyList<IFaqModelConverter> converters,
        IContentRepository contentRepository,
        ContentReference parentContentLink,
        IEnumerable<FaqModel> models,
        Type propertyType,
        object currentValue = null)
    {
        EnsureAnyConverter(converters);

        // A property that is not a ContentArea gets a fresh list from the first converter, and
        // currentValue is ignored.
        if (propertyType != typeof(ContentArea))
            return converters[0].ConvertFromModels(contentRepository, parentContentLink, models);

        // ContentArea saves force a new version, publish and skip validation, and no commit is
        // passed to the writer.
        var options = new FaqContentAreaSaveOptions(
            contentRepository,
            parentContentLink,
            SaveAction.ForceNewVersion |
            SaveAction.Publish |
            SaveAction.SkipValidation);
        var writer = new FaqContentAreaWriter(options);

        return writer.Save(converters, models, currentValue as ContentArea, null);
    }

    public static object ConvertFromModelsAsDraft(this IReadOnlyList<IFaqModelConverter> converters,
        IContentRepository contentRepository,
        ContentReference parentContentLink,
        IEnumerable<FaqModel> models,
        Type propertyType,
        object currentValue = null,
        IFaqSharedDraftSource draftSource = null,
        IFaqEditPermission editPermission = null,
        IFaqCommit commit = null,
        CultureInfo language = null)
    {
        EnsureAnyConverter(converters);

        // For list properties, the built list is handed to commit, when one is given, before it is
        // returned.
        if (propertyType != typeof(ContentArea))
        {
            var value = converters[0].ConvertFromModels(contentRepository, parentContentLink, models);
            commit?.Commit(value);
            return value;
        }

        // Draft saves use Save instead of Publish and set KeepUnchangedItems. The draft source,
        // permission check and language are passed through to the writer.
        var options = new FaqContentAreaSaveOptions(
            contentRepository,
            parentContentLink,
            SaveAction.ForceNewVersion | SaveAction.Save | SaveAction.SkipValidation)
        {
            KeepUnchangedItems = true,
            DraftSource = draftSource,
            EditPermission = editPermission,
            Language = language
        };

        return new FaqContentAreaWriter(options).Save(converters, models, currentValue as ContentArea, commit);
    }

    private static void EnsureAnyConverter(IReadOnlyList<IFaqModelConverter> converters)
    {
        if (converters.Count == 0)
        {
            throw new InvalidOperationException("No FAQ model converter was resolved.");
        }
    }

    private static FaqContainerKind GetFaqContainerKind(IFaqModelConverter converter, object value)
    {
        // Null is checked first because null is not an instance of any type.
        if (value == null) return FaqContainerKind.Null;
        if (value is ContentArea) return FaqContainerKind.ContentArea;

        return converter.FaqListType.IsInstanceOfType(value)
            ? FaqContainerKind.Collection
            : FaqContainerKind.Unsupported;
    }

    private enum FaqContainerKind
    {
        Unsupported,
        Null,
        Collection,
        ContentArea
    }
}
