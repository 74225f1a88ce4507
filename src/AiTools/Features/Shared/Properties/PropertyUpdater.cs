/*
 * Writes new values into a content item's properties, saves and publishes the change, then reloads
 * the item in the requested language to check that each value held. Both public methods follow the
 * same path: make a writable clone, set the values, save once with the same save flags, reload,
 * and compare each stored value with the written one through PropertyValuesAreEqual.
 * UpdatePropertyValue handles one property and throws when it is missing, while
 * UpdatePropertiesValue handles many and reports each failure as a localized message in its result
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

internal class PropertyUpdater : IPropertyUpdater
{
    private readonly IContentRepository _contentRepository;
    private readonly IPropertyLoader _propertyLoader;
    private readonly ILocalizationService _localizationService;

    public PropertyUpdater(IContentRepository contentRepository, IPropertyLoader propertyLoader, ILocalizationService localizationService)
    {
        _contentRepository = contentRepository;
        _propertyLoader = propertyLoader;
        _localizationService = localizationService;
    }

    public bool UpdatePropertyValue(IContent ownerContent, string contentLanguage, Guid propertyContentTypeGuid, string propertyName, object? value)
    {
        // Saves into the current version and publishes it without running validation; a missing
        // property throws below before any save happens.
        const SaveAction action = SaveAction.ForceCurrentVersion | SaveAction.Publish | SaveAction.SkipValidation | SaveAction.DelayedPublish;

        // Loaded content is read-only in the CMS, so values are set on a writable clone and the
        // caller's instance is left unchanged.
        var contentData = CreateWritableClone(ownerContent);

        var propertyData = _propertyLoader.GetPropertyData(contentData, propertyName);

        if (propertyData == null)
        {
            throw new ValidationException(string.Format(_localizationService.Translate(() => LocalizationResources.Property.PropertyNotFound), propertyName));
        }

        propertyData.Value = value;

        _contentRepository.Save((IContent)contentData, action, AccessLevel.NoAccess);

        // Reloads from the repository in the given language so the check sees what was stored, not
        // the clone that was written.
        var content = _contentRepository.Get<IContent>(ownerContent.ContentLink, new LanguageSelector(contentLanguage));

        propertyData = _propertyLoader.GetPropertyData((ContentData)content, propertyName);

        if (propertyData == null)
        {
            return false;
        }

        // Clearing a property counts as success when the stored value is null as well; if only one
        // side is null, their types differ and the comparison returns false.
        if (propertyData.Value == null && value == null)
        {
            return true;
        }

        // No FAQ converters are passed, so a single update is always compared by type and value,
        // never as a FAQ list.
        return PropertyValuesAreEqual(propertyData.Value!, value!, Array.Empty<IFaqModelConverter>());
    }

    /// <summary>
    /// Missing properties are reported at once and left out of the save, and the rest are saved
    /// together in one call. For example, with keys Title and Missing, the list holds the not-found
    /// error for Missing first, then Title's result after the reload check. The lookup before the
    /// save uses the dictionary key, but the check afterwards uses the model's PropertyName, so the
    /// two must match.
    /// </summary>
    public List<UpdatePropertyValueResult> UpdatePropertiesValue(IContent ownerContent, string contentLanguage, Dictionary<string, UpdatePropertyValueModel> properties)
    {
        var results = new List<UpdatePropertyValueResult>();
        var successfulUpdates = new List<UpdatePropertyValueModel>();
        var contentData = CreateWritableClone(ownerContent);

        foreach (var model in properties)
        {
            var updatePropertyValueModel = model.Value;
            var key = model.Key;
            var value = updatePropertyValueModel.Value;
            var propertyData = _propertyLoader.GetPropertyData(contentData, key);

            if (propertyData == null)
            {
                results.Add(new UpdatePropertyValueResult { PropertyName = key, ErrorMessage = string.Format(_localizationService.Translate(() => LocalizationResources.Property.PropertyNotFound), key) });
                continue;
            }

            propertyData.Value = value;
            successfulUpdates.Add(updatePropertyValueModel);
        }

        const SaveAction action = SaveAction.ForceCurrentVersion | SaveAction.Publish | SaveAction.SkipValidation | SaveAction.DelayedPublish;

        // The save runs even when every property was missing, and then publishes the unchanged
        // clone.
        _contentRepository.Save((IContent)contentData, action, AccessLevel.NoAccess);

        var content = _contentRepository.Get<IContent>(ownerContent.ContentLink, new LanguageSelector(contentLanguage));

        foreach (var updatePropertyValueModel in successfulUpdates)
        {
            var result = new UpdatePropertyValueResult { PropertyName = updatePropertyValueModel.PropertyName };
            results.Add(result);

            var propertyData = _propertyLoader.GetPropertyData((ContentData)content, updatePropertyValueModel.PropertyName);
            if (propertyData == null)
            {
                result.ErrorMessage = string.Format(_localizationService.Translate(() => LocalizationResources.Property.PropertyNotFound), updatePropertyValueModel.PropertyName);
                continue;
            }

            // Both null means the clear held, so this result keeps no error and counts as success.
            if (propertyData.Value == null && updatePropertyValueModel.Value == null)
            {
                continue;
            }

            if (!PropertyValuesAreEqual(propertyData.Value!, updatePropertyValueModel.Value!, updatePropertyValueModel.FaqModelConverters))
            {
                result.ErrorMessage = string.Format(_localizationService.Translate(() => LocalizationResources.Property.UpdateFail), updatePropertyValueModel.PropertyName);
            }
        }

        return results;
    }

    /// <summary>
    /// With FAQ converters, the values must first hold the same container kind by the first
    /// converter's test; both are then turned into FAQ models and compared through CompareFaqs.
    /// Otherwise the runtime types must match, XhtmlString values are compared by their string
    /// form, and anything else is compared by Equals.
    /// </summary>
    private bool PropertyValuesAreEqual(object first, object second, IReadOnlyList<IFaqModelConverter> faqModelConverters)
    {
        var firstPropertyType = first?.GetType();
        var secondPropertyType = second?.GetType();

        if (faqModelConverters.Count > 0)
        {
            if (!faqModelConverters[0].HasSameFaqContainerKind(first, second))
            {
                return false;
            }

            var firstFaqs = faqModelConverters.ConvertToModels(first).ToList();
            var secondFaqs = faqModelConverters.ConvertToModels(second).ToList();

            return FaqModelHelpers.CompareFaqs(firstFaqs, secondFaqs);
        }

        if (firstPropertyType != secondPropertyType)
        {
            return false;
        }

        return firstPropertyType == typeof(XhtmlString)
            ? string.Equals(first?.ToString(), second?.ToString())
            : Equals(first, second);
    }

    private ContentData CreateWritableClone(IContent content) => (ContentData)((ContentData)content).CreateWritableClone();
}

public class UpdatePropertyValueModel
{
    public string PropertyName { get; set; } = string.Empty;
    public object? Value { get; set; }
    public Guid ContentTypeGuid { get; set; }
    public IReadOnlyList<IFaqModelConverter> FaqModelConverters { get; set; } = Array.Empty<IFaqModelConverter>();
}

public class UpdatePropertyValueResult
{
    public bool IsSuccess => string.IsNullOrWhiteSpace(ErrorMessage);
    public string PropertyName { get; set; } = string.Empty;
    public string? ErrorMessage { get; set; }
}
