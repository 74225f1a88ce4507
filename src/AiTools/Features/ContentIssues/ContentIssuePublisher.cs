/*
 * Publishes approved suggestion texts into content properties and updates each content issue's
 * records. PublishManyAsync loads the issues by id, rejects items that are unknown, empty, of
 * invalid length or without a property to write, and groups the rest by owner content reference
 * and language. UpdateContentAsync then loads each owner content once in that language, checks the
 * caller's permission and writes all grouped properties through the text property updater. For
 * each success it updates the issue entity and its issue page record. The returned list holds only
 * failures, so an empty list means everything was published.
 */
using System.Security.Principal;
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

internal class ContentIssuePublisher : IContentIssuePublisher
{
    private readonly IContentIssueRepository _contentIssueRepository;
    private readonly IPropertyLoader _propertyLoader;
    private readonly ITextPropertyUpdater _textPropertyUpdater;
    private readonly IContentLoader _contentLoader;
    private readonly IIssuePageContentIssueRepository _issuePageContentIssueRepository;
    private readonly ITextIssueValidatorService _textIssueValidator;
    private readonly IContentIssueMapper _contentIssueMapper;
    private readonly IPermissionEvaluator _permissionEvaluator;
    private readonly ILocalizationService _localizationService;

    public ContentIssuePublisher(
        IContentIssueRepository contentIssueRepository,
        IPropertyLoader propertyLoader,
        ITextPropertyUpdater textPropertyUpdater,
        IContentLoader contentLoader,
        IIssuePageContentIssueRepository issuePageContentIssueRepository,
        ITextIssueValidatorService textIssueValidator,
        IContentIssueMapper contentIssueMapper,
        IPermissionEvaluator permissionEvaluator,
        ILocalizationService localizationService)
    {
        _contentIssueRepository = contentIssueRepository;
        _propertyLoader = propertyLoader;
        _textPropertyUpdater = textPropertyUpdater;
        _contentLoader = contentLoader;
        _issuePageContentIssueRepository = issuePageContentIssueRepository;
        _textIssueValidator = textIssueValidator;
        _contentIssueMapper = contentIssueMapper;
        _permissionEvaluator = permissionEvaluator;
        _localizationService = localizationService;
    }
    
    /// <summary>
    /// principal may be null; it is passed unchanged to the permission check and the mapper.
    /// </summary>
    public async Task<IEnumerable<ContentIssueModel>> PublishManyAsync(
        IEnumerable<PublishItem> publishItems,
        IPrincipal principal = null)
    {
        var publishResults = new List<ContentIssueModel>();
        
        // Fetches all issues in one query rather than one per item.
        var entities = await _contentIssueRepository.GetListByIdsAsync(publishItems.Select(x => x.Id));
        
        // ToDictionary throws ArgumentException if the returned entities contain a repeated Id.
        var issueDic = entities.ToDictionary(x => x.Id, x => x);

        // Groups inputs by owner content and language so each content version is loaded,
        // permission-checked and updated in one UpdateProperties call, however many of its issues
        // are published.
        var groupedByOwnerContentDic = new Dictionary<(ContentReference ContentReference, string Language), List<UpdateTextPropertyInput>>();
        
        // Items with a repeated Id each add their own input for the same issue.
        foreach (var publishItem in publishItems)
        {
            if (!issueDic.TryGetValue(publishItem.Id, out var contentIssue))
            {
                publishResults.Add(new ContentIssueModel
                {
                    Id = publishItem.Id,
                    Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.ContentIssueNotFound)
                });
                
                continue;
            }

            // Whitespace-only text counts as empty and is rejected before validation.
            if (string.IsNullOrWhiteSpace(publishItem.Text))
            {
                publishResults.Add(new ContentIssueModel
                {
                    Id = publishItem.Id,
                    Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.TextCannotBeEmpty)
                });
                
                continue;
            }
            
            var validationResult =
                _textIssueValidator.Validate((ContentIssueType)contentIssue.ContentIssueType, publishItem.Text);
            
            // Only an InvalidLength result blocks publishing; a null result or any other type lets
            // the item through.
            if (validationResult is not null && validationResult.Type is TextIssueValidationType.InvalidLength)
            {
                publishResults.Add(new ContentIssueModel
                {
                    Id = publishItem.Id,
                    Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.TextMustBeInRange)
                });
                
                continue;
            }

            var propertyName = contentIssue.TargetPropertyName;
            // A Missing issue with no target property writes into its source property instead.
            if (string.IsNullOrWhiteSpace(propertyName) && contentIssue.ContentIssueType == ContentIssueType.Missing)
                propertyName = contentIssue.SourcePropertyName;
            
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                publishResults.Add(new ContentIssueModel
                {
                    Id = publishItem.Id,
                    Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.TargetPropertyNameNotFound)
                });
                
                continue;
            }
            
            var contentReference = contentIssue.GetContentReference();
            // The tuple key compares the ContentReference by its equality and the language string
            // case-sensitively.
            var groupByOwnerContent = (contentReference, contentIssue.OwnerContentLanguage);
            if (!groupedByOwnerContentDic.TryGetValue(groupByOwnerContent, out var inputValues))
            {
                inputValues = new List<UpdateTextPropertyInput>();
                groupedByOwnerContentDic.Add(groupByOwnerContent, inputValues);
            }
            
            inputValues.Add(new UpdateTextPropertyInput
            {
                ContentIssue = contentIssue,
                Text = publishItem.Text,
                PropertyName = propertyName
            });
        }

        // Groups are processed one after another, each awaited before the next.
        foreach (var item in groupedByOwnerContentDic)
        {
            var updateContentResults = await UpdateContentAsync(item.Key.ContentReference, item.Key.Language, item.Value, principal);
            foreach (var result in updateContentResults)
            {
                if (result.IsSuccess == false)
                {
                    // Failures are mapped together with their error message; successes add
                    // nothing, so the caller sees only problems.
                    var contentIssueModel = _contentIssueMapper.ToContentIssueModel(result.ContentIssue, principal, result.ErrorMessage);
                    
                    publishResults.Add(contentIssueModel); 
                }
            }
        }
        
        return publishResults;
    }

    /// <summary>
    /// Returns results for one owner content. If loading or the permission check fails, every input
    /// gets the same error. Otherwise, Missing issues without source data fail one by one and the
    /// rest go to the property updater.
    /// </summary>
    private async Task<List <UpdateTextPropertyResult>> UpdateContentAsync(
        ContentReference ownerContentReference,
        string ownerContentLanguage,
        IEnumerable<UpdateTextPropertyInput> propertyInputs,
        IPrincipal principal)
    {
        // LanguageSelector fixes the language branch that is loaded and then updated.
        var loaderOptions = new LanguageSelector(ownerContentLanguage);
        
        if (!_contentLoader.TryGet(ownerContentReference, loaderOptions, out IContent content))
        {
            // string.Format inserts the content reference into the localized not-found message.
            return propertyInputs.Select(x => new UpdateTextPropertyResult
            {
                ContentIssue = x.ContentIssue,
                Text = x.Text,
                ErrorMessage = string.Format(_localizationService.Translate(() => LocalizationResources.ContentIssue.ContentHasThisIdNotFound), ownerContentReference)
            }).ToList();
        }
        
        if (!_permissionEvaluator.HasPermission(content, principal))
        {
            return propertyInputs.Select(x => new UpdateTextPropertyResult
            {
                ContentIssue = x.ContentIssue,
                ErrorMessage = _localizationService.Translate(() => LocalizationResources.ContentIssue.NoPublishPermission)
            }).ToList();
        }
        
        var updateContentResults = new List<UpdateTextPropertyResult>();
        
        var inputValues = new List<UpdateTextPropertyInput>();
        // Collects XhtmlString source values keyed by source property name for the updater; TryAdd
        // keeps the first when two issues share a source property.
        var sourceDataDic = new Dictionary<string, XhtmlString>();

        foreach (var input in propertyInputs)
        {
            // Only Missing issues need source data; a source property that yields null fails that
            // input alone while the others continue.
            if (input.ContentIssue.ContentIssueType == ContentIssueType.Missing)
            {
                var sourceData = _propertyLoader.GetSourceData(content, input.ContentIssue.SourcePropertyName);
                if (sourceData is null)
                {
                    updateContentResults.Add(new UpdateTextPropertyResult
                    {
                        ContentIssue = input.ContentIssue,
                        ErrorMessage = _localizationService.Translate(() => LocalizationResources.ContentIssue.SourcePropertyNotFound)
                    });
                    
                    continue;
                }
                
                // Source values that are not XhtmlString pass the check but are not added to the
                // dictionary.
                if (sourceData is XhtmlString xhtmlString)
                    sourceDataDic.TryAdd(input.ContentIssue.SourcePropertyName, xhtmlString);
            }
            
            inputValues.Add(input);
        }
        
        // Skips the updater entirely when every input failed the source check.
        if (inputValues.Count > 0)
        {
            var responses = _textPropertyUpdater.UpdateProperties(content, ownerContentLanguage, inputValues, sourceDataDic);

            foreach (var response in responses)
            {
                if (response.IsSuccess)
                {
                    // A published issue is set to Ignored, and its message and severity are
                    // cleared.
                    var updatedDic = new Dictionary<string, object>
                    {
                        { nameof(Data.Entities.ContentIssue.Status), ContentIssueStatus.Ignored },
                        { nameof(Data.Entities.ContentIssue.Message), null },
                        { nameof(Data.Entities.ContentIssue.MessageSeverity), null }
                    };
                    
                    // SuggestedText is cleared for every type except Missing, which keeps it.
                    if (response.ContentIssue.ContentIssueType != ContentIssueType.Missing)
                        updatedDic.Add(nameof(Data.Entities.ContentIssue.SuggestedText), null);

                    // Compares against the suggestion in the loaded entity, ignoring case. A
                    // published text that differs marks the issue Manual; e.g. "Home" against
                    // "home" keeps the generation type.
                    if (!string.Equals(response.Text, response.ContentIssue.SuggestedText, StringComparison.OrdinalIgnoreCase))
                        updatedDic.Add(nameof(Data.Entities.ContentIssue.GenerationType), ContentIssueGenerationType.Manual);
                    
                    var textIssueValidationResult = _textIssueValidator
                        .Validate((ContentIssueType)response.ContentIssue.ContentIssueType, response.Text);

                    // The published text is validated again, and the issue page record counts it
                    // as resolved when the validator returns null or Resolved.
                    var isResolved = textIssueValidationResult == null 
                                     || textIssueValidationResult.Type is TextIssueValidationType.Resolved;
                    
                    // The issue entity is updated before its issue page record, and both awaits
                    // run for each success in turn.
                    await _contentIssueRepository.UpdateByIdAsync(response.ContentIssue.Id, updatedDic);
                    await _issuePageContentIssueRepository.UpdateByContentIssueId(response.ContentIssue.Id, isResolved);
                }
                
                // Failed responses are returned unchanged for the caller to report.
                updateContentResults.Add(response);
            }
        }

        return updateContentResults;
    }
}
