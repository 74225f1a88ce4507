/*
 * Publishes corrected texts for content issues back into CMS content. PublishManyAsync resolves
 * each item's target property, groups items by owner content, target content and owner language,
 * and hands each group to UpdateContentAsync. UpdateContentAsync loads both content items in the
 * owner language and checks publish permission once for the whole group. It then collects
 * rich-text source values for dynamic issues and lets the text property updater write the target
 * content. Successful writes are recorded through the base class's UpdateContentIssue, and only
 * failures go back to the caller.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Security.Principal;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

/// <summary>
/// Subclasses supply only ProviderName and share the publish flow. The repositories and validator
/// go to ContentIssuePublisherBase, which also provides the LocalizationService used for messages.
/// </summary>
public abstract class DefaultContentIssuePublisherBase : ContentIssuePublisherBase, IContentIssuePublisher
{
    private readonly IPropertyLoader _propertyLoader;
    private readonly ITextPropertyUpdater _textPropertyUpdater;
    private readonly IContentLoader _contentLoader;
    private readonly IContentIssueMapper _contentIssueMapper;
    private readonly IPermissionEvaluator _permissionEvaluator;

    /// <summary>
    /// Built on first use by PublishPermissionChecker and reused for the lifetime of this
    /// publisher.
    /// </summary>
    private ContentIssuePublishPermissionChecker? _publishPermissionChecker;
    public abstract string ProviderName { get; }

    protected DefaultContentIssuePublisherBase(IContentIssueRepository contentIssueRepository,
        IPropertyLoader propertyLoader,
        ITextPropertyUpdater textPropertyUpdater,
        IContentLoader contentLoader,
        IIssuePageContentIssueRepository issuePageContentIssueRepository,
        IIssueValidatorService issueValidator,
        IContentIssueMapper contentIssueMapper,
        IPermissionEvaluator permissionEvaluator,
        ILocalizationService localizationService)
        : base(localizationService, issueValidator, contentIssueRepository, issuePageContentIssueRepository)
    {
        _propertyLoader = propertyLoader;
        _textPropertyUpdater = textPropertyUpdater;
        _contentLoader = contentLoader;
        _contentIssueMapper = contentIssueMapper;
        _permissionEvaluator = permissionEvaluator;
    }

    private ContentIssuePublishPermissionChecker PublishPermissionChecker
    {
        get
        {
            return _publishPermissionChecker ??= new ContentIssuePublishPermissionChecker(_contentLoader, _permissionEvaluator);
        }
    }

    /// <summary>
    /// Returns only problems: items with no target property name and items whose update failed, so
    /// an empty result means every item was written. Example: items A and B for owner 5, target 5,
    /// language en, and item C for owner 5, target 7, en, form two groups, so UpdateContentAsync
    /// runs twice.
    /// </summary>
    public async Task<IEnumerable<ContentIssueModel>> PublishManyAsync(IEnumerable<PublishContentItem> publishContentIssues,
        IPrincipal? principal = null, CancellationToken cancellationToken = default)
    {
        List<ContentIssueModel> publishResults = [];
        // Items that share owner, target and language are updated together, so content is loaded
        // and permission is checked once per group rather than once per item.
        Dictionary<(ContentReference OwnerContentReference, ContentReference TargetContentReference, string OwnerContentLanguage),
            List<UpdateTextPropertyInput>> contentIssuesByContent = [];

        foreach (var publishContentIssue in publishContentIssues)
        {
            var targetPropertyName = publishContentIssue.ContentIssue.TargetPropertyName;

            // A dynamic issue may leave the target name blank and write back into the property it
            // was found in.
            if (string.IsNullOrWhiteSpace(targetPropertyName) && (ContentIssueType)publishContentIssue.ContentIssue.ContentIssueType == ContentIssueType.Dynamic)
            {
                targetPropertyName = publishContentIssue.ContentIssue.SourcePropertyName;
            }

            // Without a property name there is nothing to update. This result carries only the
            // issue id and a message and does not pass through the issue mapper.
            if (string.IsNullOrWhiteSpace(targetPropertyName))
            {
                publishResults.Add(new ContentIssueModel
                {
                    Id = publishContentIssue.ContentIssue.Id,
                    Message = LocalizationService.Translate(() => LocalizationResources.ContentIssue.TargetPropertyNameNotFound)
                });

                continue;
            }

            var ownerContentReference = publishContentIssue.ContentIssue.GetOwnerContentReference();
            var targetContentReference = publishContentIssue.ContentIssue.GetTargetContentReference();

            var key = (ownerContentReference, targetContentReference, publishContentIssue.ContentIssue.OwnerContentLanguage);

            if (!contentIssuesByContent.TryGetValue(key, out var updateInputs))
            {
                updateInputs = [];
                contentIssuesByContent.Add(key, updateInputs);
            }

            updateInputs.Add(new UpdateTextPropertyInput
            {
                ContentIssue = publishContentIssue.ContentIssue,
                Text = publishContentIssue.Text,
                PropertyName = targetPropertyName
            });
        }

        foreach (var keyValuePair in contentIssuesByContent)
        {
            var ownerContentReference = keyValuePair.Key.OwnerContentReference;
            var targetContentReference = keyValuePair.Key.TargetContentReference;
            var ownerContentLanguage = keyValuePair.Key.OwnerContentLanguage;
            var contentIssueInputs = keyValuePair.Value;

            var updateTextPropertyResults = await UpdateContentAsync(ownerContentReference, targetContentReference,
                ownerContentLanguage, contentIssueInputs, principal);

            // Successful updates are dropped here. Failures are mapped with Error severity so the
            // editor sees why each item was not published.
            foreach (var updateTextPropertyResult in updateTextPropertyResults)
            {
                if (!updateTextPropertyResult.IsSuccess)
                {
                    var contentIssueModel = await _contentIssueMapper.ToContentIssueModelAsync(
                        updateTextPropertyResult.ContentIssue, principal, 
                        updateTextPropertyResult.ErrorMessage, ContentIssueMessageSeverity.Error);
                    publishResults.Add(contentIssueModel);
                }
            }
        }

        return publishResults;
    }

    /// <summary>
    /// Every returned result belongs to one input of the group. A missing owner or target, or a
    /// failed permission check, fails all inputs with the same message; otherwise each input fails
    /// or succeeds on its own.
    /// </summary>
    private async Task<IEnumerable<IUpdateTextPropertyResult>> UpdateContentAsync(ContentReference ownerContentReference,
        ContentReference targetContentReference, string ownerContentLanguage, IEnumerable<IUpdateTextPropertyInput> propertyInputs,
        IPrincipal? principal)
    {
        // The same selector serves both loads and the permission check, so all of them see the
        // owner-language version.
        var loaderOptions = new LanguageSelector(ownerContentLanguage);

        if (!_contentLoader.TryGet<IContent>(ownerContentReference, loaderOptions, out var ownerContent))
        {
            // Select is deferred, so these failure results and their translated messages are built
            // when the caller enumerates them.
            return propertyInputs.Select(x => new UpdateTextPropertyResult
            {
                ContentIssue = x.ContentIssue,
                PropertyValue = x.Text,
                ErrorMessage = string.Format(LocalizationService.Translate(() => LocalizationResources.ContentIssue.ContentHasThisIdNotFound), ownerContentReference)
            });
        }

        if (!_contentLoader.TryGet<IContent>(targetContentReference, loaderOptions, out var targetContent))
        {
            return propertyInputs.Select(x => new UpdateTextPropertyResult
            {
                ContentIssue = x.ContentIssue,
                PropertyValue = x.Text,
                ErrorMessage = string.Format(LocalizationService.Translate(() => LocalizationResources.ContentIssue.ContentHasThisIdNotFound), targetContentReference)
            });
        }

        // Permission is checked once for the group; if it fails, no input of the group is written.
        if (!PublishPermissionChecker.CanPublish(ownerContent, targetContent, propertyInputs, loaderOptions, principal))
        {
            return propertyInputs.Select(x => new UpdateTextPropertyResult
            {
                ContentIssue = x.ContentIssue,
                ErrorMessage = LocalizationService.Translate(() => LocalizationResources.ContentIssue.NoPublishPermission)
            });
        }

        List<IUpdateTextPropertyResult> updateContentResults = [];
        List<IUpdateTextPropertyInput> updateTextPropertyInputs = [];
        // Rich-text source values keyed by source property name, passed to the updater together
        // with the inputs.
        Dictionary<string, XhtmlString> sourceRichTextPropertiesByName = [];

        foreach (var propertyInput in propertyInputs)
        {
            if ((ContentIssueType)propertyInput.ContentIssue.ContentIssueType == ContentIssueType.Dynamic)
            {
                // The source value is read from the owner content, while the write later goes to
                // the target content.
                var sourceData = _propertyLoader.GetSourceData(ownerContent, propertyInput.ContentIssue.SourcePropertyName);

                // A dynamic issue whose source property yields nothing fails by itself and is left
                // out of the update batch.
                if (sourceData == null)
                {
                    updateContentResults.Add(new UpdateTextPropertyResult
                    {
                        ContentIssue = propertyInput.ContentIssue,
                        ErrorMessage = LocalizationService.Translate(() => LocalizationResources.ContentIssue.SourcePropertyNotFound)
                    });

                    continue;
                }

                if (sourceData is XhtmlString richTextProperty)
                {
                    // TryAdd keeps the first value when several issues share a source property;
                    // they all read the same property of the same content.
                    sourceRichTextPropertiesByName.TryAdd(propertyInput.ContentIssue.SourcePropertyName, richTextProperty);
                }
            }

            updateTextPropertyInputs.Add(propertyInput);
        }

        // Skips the updater when every input has already failed, for example when all are dynamic
        // issues with missing sources.
        if (updateTextPropertyInputs.Count > 0)
        {
            var otherUpdateTextPropertyResults = _textPropertyUpdater.UpdateProperties(targetContent, ownerContentLanguage, updateTextPropertyInputs,
                sourceRichTextPropertiesByName);

            foreach (var response in otherUpdateTextPropertyResults)
            {
                if (response.IsSuccess)
                {
                    // Issue records are updated one response at a time and only after the updater
                    // reports success. A failed write does not touch the stored issue here.
                    await UpdateContentIssue(response.ContentIssue, response.PropertyValue);
                }

                updateContentResults.Add(response);
            }
        }

        return updateContentResults;
    }
}
