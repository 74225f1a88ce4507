/*
 * Turns a batch of suggested texts, each tied to a content issue, into one new value per property
 * and hands all of them to the property updater in a single save. Inputs are grouped by property
 * and then by issue id, and each issue's result object is filled along the way. Alt texts are
 * written into their property's shared XHTML, FAQ suggestions are merged with the FAQs now in the
 * CMS and converted to the property's own type, and other texts are used as given. Failures from
 * the save are then copied to every issue of that property that has no error yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

internal class TextPropertyUpdater : ITextPropertyUpdater
{
    private readonly IPropertyUpdater _propertyUpdater;
    private readonly IPropertyLoader _propertyLoader;
    private readonly IContentIssueContentLoader _contentIssueContentLoader;
    private readonly IContentRepository _contentRepository;
    private readonly ILocalizationService _localizationService;

    public TextPropertyUpdater(IPropertyUpdater propertyUpdater, IPropertyLoader propertyLoader, IContentIssueContentLoader contentIssueContentLoader, IContentRepository contentRepository, ILocalizationService localizationService)
    {
        _propertyUpdater = propertyUpdater;
        _propertyLoader = propertyLoader;
        _contentIssueContentLoader = contentIssueContentLoader;
        _contentRepository = contentRepository;
        _localizationService = localizationService;
    }

    public List<IUpdateTextPropertyResult> UpdateProperties(IContent content, string ownerContentLanguage, IEnumerable<IUpdateTextPropertyInput> propertyInputs, Dictionary<string, XhtmlString> xhtmlStrings)
    {
        var propertyUpdateModels = new Dictionary<string, UpdatePropertyValueModel>();
        // Two inputs with the same property and the same issue id make ToDictionary throw, because
        // ids are the keys within a property group.
        var groupedResults = propertyInputs.GroupBy(model => model.PropertyName).ToDictionary(
            keySelector: group => group.Key,
            elementSelector: group => group.ToDictionary(model => model.ContentIssue.Id, model => new UpdateTextPropertyResult { ContentIssue = model.ContentIssue, PropertyValue = model.Text }));

        foreach ((var propertyName, var dictionary) in groupedResults)
        {
            foreach ((_, var updateTextPropertyResult) in dictionary)
            {
                var contentIssue = updateTextPropertyResult.ContentIssue;
                var textValue = updateTextPropertyResult.PropertyValue as string;

                var cmsFaqs = new List<FaqModel>();
                IReadOnlyList<IFaqModelConverter> faqModelConverters = Array.Empty<IFaqModelConverter>();

                if ((ContentIssueType)contentIssue.ContentIssueType == ContentIssueType.Faq)
                {
                    // Only FAQ issues load the current CMS FAQs and the converters that can read
                    // them; for other issue types the list stays empty and no converter is set.
                    cmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out faqModelConverters);
                }

                var faqModelConverter = faqModelConverters.FirstOrDefault();

                // One update model is kept per property. When several issues target the same
                // property, the converters and content type guid come from the first issue, and
                // any later issue can overwrite the model's Value.
                if (!propertyUpdateModels.TryGetValue(propertyName, out var propertyUpdateModel))
                {
                    propertyUpdateModel = new UpdatePropertyValueModel { ContentTypeGuid = contentIssue.ContentTypeGuid, FaqModelConverters = faqModelConverters, PropertyName = propertyName };
                    propertyUpdateModels[propertyName] = propertyUpdateModel;
                }

                // Each alt text edit starts from xhtmlStrings and is written back to it, so
                // several image issues on one property add their alt texts to the same markup, and
                // the model holds the combined result. An image issue whose property has no entry
                // there falls through to the branches below.
                if (textValue != null && (ContentIssueType)contentIssue.ContentIssueType == ContentIssueType.AltText && xhtmlStrings.TryGetValue(propertyName, out var xhtmlString))
                {
                    // SourceContent names the image whose alt text is set; without it, this issue
                    // gets an error and the model value is left as it was.
                    if (string.IsNullOrEmpty(contentIssue.SourceContent))
                    {
                        updateTextPropertyResult.ErrorMessage = _localizationService.Translate(() => LocalizationResources.Property.InvalidSourceContentLink);
                    }
                    else
                    {
                        xhtmlString = XhtmlStringHelpers.AddOrUpdateAltText(xhtmlString, contentIssue.SourceContent, textValue);
                        xhtmlStrings[propertyName] = xhtmlString;
                        propertyUpdateModel.Value = xhtmlString;
                    }
                }
                else if (contentIssue.TargetPropertyName == null)
                {
                    updateTextPropertyResult.ErrorMessage = _localizationService.Translate(() => LocalizationResources.Property.TargetPropertyNameMustBeSpecified);
                }
                else if ((ContentIssueType)contentIssue.ContentIssueType == ContentIssueType.Faq)
                {
                    if (faqModelConverter == null)
                    {
                        updateTextPropertyResult.ErrorMessage = _localizationService.Translate(() => LocalizationResources.Faq.CannotResolveFaqModelConverter);
                        continue;
                    }

                    var faqs = FaqModelHelpers.DeserializeFaqList(textValue);
                    faqs = FaqModelHelpers.SyncCurrentFaqsFromCms(faqs, cmsFaqs).ToList();

                    // After the sync, FAQs marked Existing take their question and answer from the
                    // CMS FAQ with the same id, so suggested text is kept only for FAQs of other
                    // statuses.
                    foreach (var faq in faqs.Where(x => x.Status == FaqStatus.Existing))
                    {
                        var cmsFaq = cmsFaqs.FirstOrDefault(x => x.Id == faq.Id);
                        if (cmsFaq != null)
                        {
                            faq.Question = cmsFaq.Question;
                            faq.Answer = cmsFaq.Answer;
                        }
                    }

                    // FAQs flagged for deletion are dropped before conversion.
                    var updatedFaqs = faqs.Where(x => !x.ShouldDelete);
                    var currentValue = _contentIssueContentLoader.GetCurrentValue(contentIssue, content);
                    // The target type comes from the property data, then from the type of the
                    // current value, then from the converter's own FAQ list type, whichever is
                    // found first.
                    var propertyValueType = _propertyLoader.GetPropertyData(content, contentIssue.TargetPropertyName!)?.PropertyValueType
                        ?? currentValue?.GetType()
                        ?? faqModelConverter.FaqListType;
                    var convertToCmsModel = faqModelConverters.ConvertFromModels(_contentRepository, content.ContentLink, updatedFaqs, propertyValueType, currentValue);

                    propertyUpdateModel.Value = convertToCmsModel;
                    // The result carries the converted CMS value rather than the raw suggestion
                    // text.
                    updateTextPropertyResult.PropertyValue = convertToCmsModel;
                }
                else
                {
                    // Plain texts, such as meta titles, are passed on unchanged.
                    propertyUpdateModel.Value = updateTextPropertyResult.PropertyValue;
                }
            }
        }

        // Only failed saves are handled here; an issue that already has its own error, such as a
        // missing source, keeps that message.
        foreach (var result in _propertyUpdater.UpdatePropertiesValue(content, ownerContentLanguage, propertyUpdateModels).Where(x => !x.IsSuccess))
        {
            // All possible ContentIssueModels for the propertyName will get the error message.
            foreach (var contentIssueModel in groupedResults[result.PropertyName].Values)
            {
                if (string.IsNullOrWhiteSpace(contentIssueModel.ErrorMessage))
                {
                    contentIssueModel.ErrorMessage = result.ErrorMessage;
                }
            }
        }

        // Flattens the groups back into one list, with one result per input.
        return groupedResults.SelectMany(x => x.Value).Select(x => x.Value).OfType<IUpdateTextPropertyResult>().ToList();
    }
}

internal class UpdateTextPropertyResult : IUpdateTextPropertyResult
{
    public bool IsSuccess => string.IsNullOrWhiteSpace(ErrorMessage);
    public object? PropertyValue { get; set; }
    public ContentIssue ContentIssue { get; set; } = new ContentIssue();
    public string? ErrorMessage { get; set; }
}

internal class UpdateTextPropertyInput : IUpdateTextPropertyInput
{
    public string PropertyName { get; set; } = string.Empty;
    public string? Text { get; set; }
    public ContentIssue ContentIssue { get; set; } = new ContentIssue();
}
