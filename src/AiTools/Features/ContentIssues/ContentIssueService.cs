/*
 * Application service behind the content-issue endpoints: it lists issues page by page, asks the
 * text generator for a suggestion, saves manual edits and hands publishing to
 * ContentPublisherMediator. Every single-issue operation loads the entity first and throws
 * EntityNotFoundException when it is gone. Suggest and edit refuse FAQ issues with a message
 * response rather than an exception. Updates go through UpdateByIdAsync with a dictionary that
 * maps property names to new values. The entity is then reloaded and mapped, so the caller sees
 * the stored state.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.AiTools.Exceptions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

internal class ContentIssueService : IContentIssueService
{
    private readonly IContentIssueRepository _contentIssueRepository;
    private readonly LanguageNameResolver _languageNameResolver;
    private readonly TextGenerator _textGenerator;
    private readonly IContentIssueMapper _contentIssueMapper;
    private readonly ContentPublisherMediator _contentPublisherMediator;
    private readonly IAiServiceConnectorResolver _serviceConnectorResolver;
    private readonly LicenseValidator _licenseValidator;
    private readonly ILocalizationService _localizationService;

    public ContentIssueService(
        IContentIssueRepository contentIssueRepository,
        LanguageNameResolver languageNameResolver,
        TextGenerator textGenerator,
        IContentIssueMapper contentIssueMapper,
        ContentPublisherMediator contentPublisherMediator,
        IAiServiceConnectorResolver serviceConnectorResolver,
        LicenseValidator licenseValidator,
        ILocalizationService localizationService)
    {
        _contentIssueRepository = contentIssueRepository;
        _languageNameResolver = languageNameResolver;
        _textGenerator = textGenerator;
        _contentIssueMapper = contentIssueMapper;
        _contentPublisherMediator = contentPublisherMediator;
        _serviceConnectorResolver = serviceConnectorResolver;
        _licenseValidator = licenseValidator;
        _localizationService = localizationService;
    }

    public async Task<ListContentIssuesResponse> ListAsync(ListContentIssuesInput input)
    {
        // The site filter applies only when SiteDefinitionId is set; otherwise the page spans all
        // sites for the language. The include flags pass straight to the repository.
        var (items, paginationData) = input.SiteDefinitionId != null
            ? await _contentIssueRepository.PaginateByLanguageAndSiteAsync(input, true, input.IncludeResolved, input.IncludeExisting)
            : await _contentIssueRepository.PaginateByLanguageAsync(input, true, input.IncludeResolved, input.IncludeExisting);

        var result = new List<ContentIssueModel>();
        // The resolved display name falls back to an empty string in the response when the
        // resolver returns null.
        string language = _languageNameResolver.Resolve(input.Language);

        // Items are mapped one after another, awaiting each mapping, so the output keeps the page
        // order.
        foreach (var item in items)
            result.Add(await _contentIssueMapper.ToContentIssueModelAsync(item));

        return new ListContentIssuesResponse
        {
            Data = result,
            Pagination = paginationData,
            LanguageName = language ?? string.Empty
        };
    }

    /// <summary>
    /// Both license checks run before the issue is loaded, so an unlicensed call fails even for an
    /// unknown id.
    /// </summary>
    public async Task<SuggestTextResponse> SuggestTextAsync(SuggestTextInput input, CancellationToken cancellationToken)
    {
        // current user has editor/admin role
        await _licenseValidator.EnsureAuthorizedUsersFeatureAsync(PrincipalHelpers.GetEmailOrUsername(null));

        // check BYOAI license (if BYOAI is enabled)
        var serviceConnector = await _serviceConnectorResolver.ResolveAsync();
        await _licenseValidator.EnsureBringYourOwnAiFeatureAsync(serviceConnector);

        var contentIssue = await GetContentIssueEntityAsync(input.Id);

        if ((ContentIssueType)contentIssue.ContentIssueType == ContentIssueType.Faq)
        {
            // FAQ issues return a response that has only a message and no Data.
            return new SuggestTextResponse 
            { 
                Message = $"Use FaqService instead of {nameof(ContentIssueService)} for {ContentIssueType.Faq}"
            };
        }

        // Any error message on the returned model is passed on as the response message below.
        var model = await _textGenerator.SuggestTextForContentIssueAsync(contentIssue, false, true, input.ShouldPublish,
                true, true, new AdditionalParameters(), cancellationToken);
        
        // The issue is reloaded instead of reusing the instance above, so the response shows
        // whatever the generation stored.
        contentIssue = await GetContentIssueEntityAsync(input.Id);

        return new SuggestTextResponse
        {
            Data = await _contentIssueMapper.ToContentIssueModelAsync(contentIssue, errorMessage: model.ErrorMessage),
        };
    }

    public async Task<EditResponse> EditAsync(EditInput input)
    {
        var contentIssue = await GetContentIssueEntityAsync(input.Id);

        if ((ContentIssueType)contentIssue.ContentIssueType == ContentIssueType.Faq)
        {
            return new EditResponse
            {
                Message = $"Use FaqService instead of {nameof(ContentIssueService)} for {ContentIssueType.Faq}"
            };
        }

        // cannot edit title when it has been resolved
        if ((ContentIssueType)contentIssue.ContentIssueType == ContentIssueType.Title && (ContentIssueStatus)contentIssue.Status == ContentIssueStatus.Resolved)
        {
            // Only resolved Title issues are locked; resolved issues of other types can still be
            // edited.
            throw new ValidationException(_localizationService.Translate(() => LocalizationResources.ContentIssue.TextNotUpdatedBecauseTheIssueWasResolved));
        }

        // Null, empty or whitespace text is stored as an empty string.
        if (string.IsNullOrWhiteSpace(input.Text))
        {
            // allow clearing the text, user might not have generated a suggestion
            input.Text = string.Empty;
        }

        // A manual edit marks the text as Manual and clears any earlier message and severity,
        // leaving Status unchanged.
        var properties = new Dictionary<string, object>
        {
            { nameof(ContentIssue.SuggestedText), input.Text },
            { nameof(ContentIssue.GenerationType), ContentIssueGenerationType.Manual },
            { nameof(ContentIssue.Message), null! },
            { nameof(ContentIssue.MessageSeverity), null! }
        };

        var model = await UpdateContentIssueEntityAsync(input.Id, properties);

        return new EditResponse { Data = model };
    }

    public async Task<PublishManyResponse> PublishManyAsync(PublishManyInput publishManyInput)
    {
        return new PublishManyResponse
        {
            Data = await _contentPublisherMediator.PublishManyAsync(publishManyInput)
        };
    }

    public async Task PublishAsync(Guid? siteDefinitionId, string language, params ContentIssueType[] contentIssueTypes)
    {
        var contentIssues = await _contentIssueRepository.GetManyAsync(siteDefinitionId, language, contentIssueTypes);

        // Every matching issue is published with its stored SuggestedText as explicit text, and
        // the per-item results are discarded. No principal is passed, so the mediator receives its
        // default of null.
        await _contentPublisherMediator.PublishManyAsync(contentIssues.Select(x => new PublishItem { Id = x.Id, Text = x.SuggestedText }));
    }

    private async Task<ContentIssue> GetContentIssueEntityAsync(Guid id)
    {
        var contentIssue = await _contentIssueRepository.GetByIdAsync(id);

        // A missing row becomes a localized EntityNotFoundException.
        return contentIssue ?? throw new EntityNotFoundException(
            _localizationService.Translate(() => LocalizationResources.ContentIssue.ContentIssueNotFound));
    }

    private async Task<ContentIssueModel> UpdateContentIssueEntityAsync(Guid id, Dictionary<string, object> parameters)
    {
        // The update is written first and then reloaded through the same lookup, so a row removed
        // in between also throws.
        await _contentIssueRepository.UpdateByIdAsync(id, parameters);

        var contentIssue = await GetContentIssueEntityAsync(id);

        return await _contentIssueMapper.ToContentIssueModelAsync(contentIssue);
    }
}
