/*
 * Builds the model that editors see for one stored issue. It copies the stored fields, loads the
 * owner and the target content, adds the editorial link and the publish permission, and for
 * translation issues fills in the current text and the source text. Any failure ends the mapping
 * early and returns the model built so far, with a message that gives the reason. A missing
 * publish right turns into a warning only when no other message is set.
 */
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Localization;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

class ContentIssueMapper : IContentIssueMapper
{
    IContentIssueContentLoader _contentIssueContentLoader;

    OptimizelyUrlHelper _urlHelper;

    LanguageNameResolver _languageNameResolver;

    IPermissionEvaluator _permissionEvaluator;

    ILocalizationService _localizationService;

    public ContentIssueMapper(
        IContentIssueContentLoader contentIssueContentLoader,
        OptimizelyUrlHelper urlHelper,
        LanguageNameResolver languageNameResolver,
        IPermissionEvaluator permissionEvaluator,
        ILocalizationService localizationService)
    {
        _contentIssueContentLoader = contentIssueContentLoader;

        _urlHelper = urlHelper;

        _languageNameResolver = languageNameResolver;

        _permissionEvaluator = permissionEvaluator;

        _localizationService = localizationService;
    }

    /// <summary>
    /// errorMessage replaces the stored message and severityOverride replaces the stored severity;
    /// a later failure step can still overwrite the message.
    /// </summary>
    public async Task<ContentIssueModel> ToContentIssueModelAsync(
        ContentIssue contentIssue,
        IPrincipal principal = null,
        string errorMessage = null,
        ContentIssueMessageSeverity? severityOverride = null)
    {
        var model = new ContentIssueModel
        {
            Id = contentIssue.Id,
            SuggestedText = contentIssue.SuggestedText,
            Status = contentIssue.Status,
            SiteProfileId = contentIssue.SiteProfileId,
            Message = errorMessage ?? contentIssue.Message,
            MessageSeverity = severityOverride.HasValue ? (int?)severityOverride.Value : contentIssue.MessageSeverity,
            GenerationType = contentIssue.GenerationType,
            TranslatedFromLanguage = contentIssue.TranslatedFromLanguage,
            TranslatedFromLanguageName = _languageNameResolver.Resolve(contentIssue.TranslatedFromLanguage),
            TranslatedFromText = contentIssue.TranslatedFromText
        };

        // When the owner can't be loaded, the not-found text replaces any message and no links or
        // permission are set, so HasPublishPermission stays false.
        if (!_contentIssueContentLoader.TryGetOwnerContent(contentIssue, out var ownerContent))
        {
            model.Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.OwnerContentNotFound);

            return model;
        }

        IContent targetContent;
        // When the effective target is the owner itself, the owner already loaded is reused and no
        // second load happens.
        if (contentIssue.OwnerContentId == contentIssue.GetEffectiveTargetContentId())
        {
            targetContent = ownerContent;
        }
        else if (!_contentIssueContentLoader.TryGetTargetContent(contentIssue, out targetContent))
        {
            model.Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.TargetContentNotFound);

            return model;
        }

        // The link points at the target content but uses the owner's language.
        model.OwnerContentEditorialUrl = _urlHelper.GetEditorialUrl(targetContent.ContentLink, contentIssue.OwnerContentLanguage);
        // Publish rights are checked on the target content, which is not the owner when the item
        // is a shared block.
        model.HasPublishPermission = _permissionEvaluator.HasPermission(targetContent, principal);

        // Only translation issues need the current text and the source text; other issue types go
        // straight to the permission check.
        if ((ContentIssueType)contentIssue.ContentIssueType == ContentIssueType.Translation)
        {
            try
            {
                model.CurrentText = _contentIssueContentLoader.GetCurrentText(contentIssue, ownerContent, targetContent);
            }
            catch (InvalidOperationException ex)
            {
                model.Message = ex.Message;

                return model;
            }

            try
            {
                // Name, links and provider are set only when this call succeeds; a loader error or
                // missing content returns the model with the exception message instead.
                var sourceContentData = await _contentIssueContentLoader.GetSourceContentDataAsync(ownerContent, contentIssue);

                model.Name = sourceContentData.Name;
                model.Url = sourceContentData.Url;
                model.ContentEditorialUrl = sourceContentData.EditorialUrl;
                model.ProviderName = contentIssue.ProviderName;
            }
            catch (InvalidOperationException ex)
            {
                model.Message = ex.Message;

                return model;
            }
            catch (ContentNotFoundException ex)
            {
                model.Message = ex.Message;

                return model;
            }
        }

        // Reached only by mappings that got this far, and never hides an earlier message; severity
        // is set to Warning along with the message.
        if (!model.HasPublishPermission && string.IsNullOrWhiteSpace(model.Message))
        {
            model.Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.NoPublishPermission);
            model.MessageSeverity = (int)ContentIssueMessageSeverity.Warning;
        }

        return model;
    }
}
