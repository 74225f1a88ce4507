/*
 * Builds the editor-facing issue page models, either one page by id or a paginated list. Both
 * entry points narrow the query to the sites the editor may publish to, then load the matching
 * issue pages, their other-language counterparts and their content issues. Each page is then
 * shaped by either the FAQ path or the general path. Loading the CMS page settles its URLs and
 * read access. Each content issue gets its owner and target content, current text or FAQs,
 * localized property caption and publish permission. The editor culture, the caption-failure flag
 * and the caption cache are kept on the instance, so they carry over between calls on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Localization;
using LocalizationService = EPiServer.Framework.Localization.LocalizationService;
using EPiServer.Security;
using Microsoft.Extensions.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssuePages;

internal class IssuePageService : IIssuePageService {
    private readonly IContentIssueRepository _contentIssueRepository;
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly IIssuePageRepository _issuePageRepository;
    private readonly IContentIssueContentLoader _contentIssueContentLoader;
    private readonly IContentLoader _contentLoader;
    private readonly IContentAccessEvaluator _contentAccessEvaluator;
    private readonly ILocalizationService _localizationService;
    private readonly LocalizationService _epiLocalizationService;
    private readonly ISiteDefinitionService _siteDefinitionService;
    private readonly LanguageNameResolver _languageNameResolver;
    private readonly OptimizelyUrlHelper _urlHelper;
    private readonly IPageFilterService _issuePageFilterService;
    private readonly ILogger<IssuePageService> _logger;
    /// <summary>
    /// Set at most once by GetEditorCulture; it stays null when the editor's language cannot be
    /// resolved.
    /// </summary>
    private CultureInfo _editorCulture;
    /// <summary>
    /// Separates "resolved to null" from "not yet resolved", so a failed lookup is not repeated for
    /// every caption.
    /// </summary>
    private bool _editorCultureResolved;
    /// <summary>
    /// Limits the caption warning to the first failure on this instance, so a page with many issues
    /// does not flood the log.
    /// </summary>
    private bool _captionFailureLogged;
    /// <summary>
    /// Caches captions by content type and property name, including null results, so each pair is
    /// loaded and localized only once.
    /// </summary>
    private readonly Dictionary<(Guid ContentTypeGuid, string PropertyName), string> _displayNames = [];

    public IssuePageService(
        IContentIssueRepository contentIssueRepository,
        IContentTypeRepository contentTypeRepository,
        IIssuePageRepository issuePageRepository,
        IContentIssueContentLoader contentIssueContentLoader,
        IContentLoader contentLoader,
        IContentAccessEvaluator contentAccessEvaluator,
        ILocalizationService localizationService,
        LocalizationService epiLocalizationService,
        ISiteDefinitionService siteDefinitionService,
        LanguageNameResolver languageNameResolver,
        OptimizelyUrlHelper urlHelper,
        IPageFilterService issuePageFilterService,
        ILogger<IssuePageService> logger) {
        _contentIssueRepository = contentIssueRepository;
        _contentTypeRepository = contentTypeRepository;
        _issuePageRepository = issuePageRepository;
        _contentIssueContentLoader = contentIssueContentLoader;
        _contentLoader = contentLoader;
        _contentAccessEvaluator = contentAccessEvaluator;
        _localizationService = localizationService;
        _epiLocalizationService = epiLocalizationService;
        _siteDefinitionService = siteDefinitionService;
        _languageNameResolver = languageNameResolver;
        _urlHelper = urlHelper;
        _issuePageFilterService = issuePageFilterService;
        _logger = logger;
    }

    public async Task<GetIssuePageResponse> GetAsync(GetIssuePageInput input) {
        Guid[] siteDefinitionIds = await GetSiteDefinitionIdsAsync(input.SiteDefinitionId, input.Category);
        // A null site list means there is no permitted site or the selected site is not permitted.
        // Only an empty model is returned then, without the not-found message.
        if (siteDefinitionIds == null) {
            return new() {
                Data = new()
            };
        }

        ContentIssueType[] contentIssueTypes = input.Category.ToContentIssueTypes();
        // Only the Metadata category drops resolved pages. The same flag goes to the lookup, the
        // count and the related-language query, so all three see the same set of pages.
        bool shouldExcludeResolvedPage = input.Category == SiteProfileCategory.Metadata;

        IssuePageProjected issuePage = await _issuePageRepository.GetIssuePageAsync(
            input.IssuePageId, input.Language, input, contentIssueTypes, shouldExcludeResolvedPage, siteDefinitionIds);
        if (issuePage == null) {
            return new() {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.IssuePage.IssuePageNotFound)
            };
        }

        // The count passes no URL selection, so TotalCount covers every page matching the
        // category, language and sites.
        int totalCount = await _issuePageRepository.CountAsync(
            input.Language, input, contentIssueTypes, filteredPageReferences: null, shouldExcludeResolvedPage, siteDefinitionIds);
        List<RelatedIssuePageProjected> relatedIssuePages = await _issuePageRepository
            .GetRelatedLanguageIssuePagesAsync([issuePage.Id], contentIssueTypes, shouldExcludeResolvedPage);

        List<ContentIssueProjected> contentIssues;
        IssuePageModel issuePageModel;

        // FAQ issues are loaded together with their related-language rows, which
        // ToFaqIssuePageModel then separates into main issues and language variants.
        if (input.Category == SiteProfileCategory.Faq) {
            contentIssues = await _contentIssueRepository.GetManyAndRelatedByIssuePagesAsync([issuePage.Id], contentIssueTypes);
            issuePageModel = await ToFaqIssuePageModel(totalCount, issuePage, relatedIssuePages, contentIssues);
        } else {
            contentIssues = await _contentIssueRepository.GetManyByIssuePagesAsync([issuePage.Id], contentIssueTypes);
            issuePageModel = await ToModel(totalCount, issuePage, relatedIssuePages, contentIssues);
        }

        // ErrorMessage is only set when the CMS page itself cannot be loaded. A missing page
        // therefore yields a failed response that still carries the partly filled model.
        return new() {
            Data = issuePageModel,
            Message = issuePageModel.ErrorMessage,
            IsSuccess = string.IsNullOrWhiteSpace(issuePageModel.ErrorMessage)
        };
    }

    public async Task<ListIssuePageResponse> ListAsync(ListIssuePageInput input) {
        Guid[] siteDefinitionIds = await GetSiteDefinitionIdsAsync(input.SiteDefinitionId, input.Category);
        if (siteDefinitionIds == null) {
            return new() {
                Data = []
            };
        }

        // Search text is matched against page URLs and yields the content references to keep. A
        // null selection means no URL filtering. The URL filter receives the requested site id
        // rather than the permitted list.
        IEnumerable<ContentReference> selectedIds = string.IsNullOrWhiteSpace(input.SearchText) ? null :
            await _issuePageFilterService.FilterByUrlAsync(input.SearchText, input.SiteDefinitionId, input.Language);

        ContentIssueType[] contentIssueTypes = input.Category.ToContentIssueTypes();
        bool shouldExcludeResolvedPage = input.Category == SiteProfileCategory.Metadata;

        (List<IssuePageProjected> issuePages, PaginationData pagination) = await _issuePageRepository.PaginateIssuePagesAsync(
            input.Language, input, contentIssueTypes, selectedIds, shouldExcludeResolvedPage, siteDefinitionIds);

        // Skips the related-language query when the current page of results is empty.
        List<RelatedIssuePageProjected> relatedIssuePages = issuePages.Count == 0
            ? []
            : await _issuePageRepository.GetRelatedLanguageIssuePagesAsync(
                issuePages.Select(x => x.Id), contentIssueTypes, shouldExcludeResolvedPage);

        var results = new List<IssuePageModel>();

        if (input.Category == SiteProfileCategory.Faq) {
            // Issues for all listed pages are fetched in one query. Each page's model then picks
            // its own rows by SourceIssuePageId, which avoids one query per page.
            List<ContentIssueProjected> contentIssues = await _contentIssueRepository.GetManyAndRelatedByIssuePagesAsync(
                issuePages.Select(x => x.Id), contentIssueTypes);

            foreach (IssuePageProjected issuePage in issuePages) {
                // Every listed model carries the same total, taken from the pagination result.
                IssuePageModel issuePageModel = await ToFaqIssuePageModel(
                    (int)pagination.TotalCount,
                    issuePage,
                    relatedIssuePages.Where(x => x.SourceIssuePageId == issuePage.Id),
                    contentIssues);

                results.Add(issuePageModel);
            }
        } else {
            List<ContentIssueProjected> contentIssues = await _contentIssueRepository.GetManyByIssuePagesAsync(
                issuePages.Select(x => x.Id), contentIssueTypes);

            foreach (IssuePageProjected issuePage in issuePages) {
                IssuePageModel issuePageModel = await ToModel(
                    (int)pagination.TotalCount,
                    issuePage,
                    relatedIssuePages.Where(x => x.SourceIssuePageId == issuePage.Id),
                    contentIssues);

                results.Add(issuePageModel);
            }
        }

        // An unresolvable language code gives an empty LanguageName rather than null.
        return new() {
            Data = results,
            Pagination = pagination,
            LanguageName = _languageNameResolver.Resolve(input.Language) ?? string.Empty
        };
    }

    private async Task<Guid[]> GetSiteDefinitionIdsAsync(Guid? selectedSiteDefinitionId, SiteProfileCategory siteProfileCategory) {
        // The permission-based site lookup is scoped by category, so the permitted set can differ
        // between FAQ and Metadata requests.
        return FilterSiteDefinitionIds(
            (await _siteDefinitionService.GetSitesBasedOnPublishPermissionAsync(siteProfileCategory))
                .Select(x => x.SiteDefinitionId),
            selectedSiteDefinitionId);
    }

    /// <summary>
    /// Returns the Site definitions to scope the issue page query to, or <c>null</c> when
    /// no issue page can be shown at all.
    /// </summary>
    internal static Guid[] FilterSiteDefinitionIds(IEnumerable<Guid> permittedSiteDefinitionIds, Guid? selectedSiteDefinitionId) {
        // Materialized once so the checks below do not enumerate the source again. Example: with
        // permitted {A, B}, no selection gives [A, B], selecting B gives [B], and selecting C
        // gives null. An empty permitted set gives null whatever is selected.
        Guid[] permittedIds = permittedSiteDefinitionIds.ToArray();

        if (permittedIds.Length == 0) {
            return null;
        }

        if (selectedSiteDefinitionId == null) {
            return permittedIds;
        }

        if (!permittedIds.Contains(selectedSiteDefinitionId.Value)) {
            return null;
        }

        return [selectedSiteDefinitionId.Value];
    }

    /// <summary>
    /// Builds the general, non-FAQ model. When the page cannot be loaded, it returns the base model
    /// carrying only its error and no issues.
    /// </summary>
    private async Task<IssuePageModel> ToModel(int totalCount, IssuePageProjected issuePage, IEnumerable<RelatedIssuePageProjected> relatedIssuePages, List<ContentIssueProjected> contentIssues) {
        (bool isSucceeded, IssuePageModel model) = await CreateIssuePageModelBaseAsync(totalCount, issuePage, relatedIssuePages);

        if (!isSucceeded) {
            return model;
        }

        // The shared list holds issues of many pages, so only this page's rows are kept. They are
        // ordered by effective target content, then provider, then property path key, then source
        // content and source property, which keeps issues of the same target together.
        model.ContentIssues = [.. contentIssues
            .Where(x => x.SourceIssuePageId == issuePage.Id)
            .OrderBy(x => x.GetEffectiveTargetContentId())
            .ThenBy(x => x.ProviderName)
            .ThenBy(x => ContentIssueHelpers.GetPathSortKey(x.TargetPropertyName))
            .ThenBy(x => x.SourceContent)
            .ThenBy(x => x.SourcePropertyName)
            .Select(x => ToContentIssueModel(x))];

        return model;
    }

    private async Task<IssuePageModel> ToFaqIssuePageModel(int totalCount, IssuePageProjected issuePage, IEnumerable<RelatedIssuePageProjected> relatedIssuePages, List<ContentIssueProjected> contentIssues) {
        (bool isSucceeded, IssuePageModel model) = await CreateIssuePageModelBaseAsync(totalCount, issuePage, relatedIssuePages);

        if (!isSucceeded) {
            return model;
        }

        // Main issues are the non-related rows that both originate from and belong to this page.
        // DistinctBy keeps the first row for each Id, so a row returned more than once shows up
        // only once.
        IOrderedEnumerable<ContentIssueProjected> entities = contentIssues
            .Where(x => x.SourceIssuePageId == issuePage.Id && x.IssuePageId == issuePage.Id && !x.IsRelated)
            .DistinctBy(x => x.Id)
            .OrderBy(x => x.GetEffectiveTargetContentId())
            .ThenBy(x => x.ProviderName)
            .ThenBy(x => ContentIssueHelpers.GetPathSortKey(x.TargetPropertyName))
            .ThenBy(x => x.SourceContent)
            .ThenBy(x => x.SourcePropertyName);

        // A related row counts as a language variant of a main issue only when it comes from the
        // same source page and matches source content, issue type, source property, effective
        // target, target property and owner. For example, an English FAQ on block 42 pairs with
        // the related Swedish row for the same block and property.
        model.ContentIssues = [.. entities
            .Select(x => ToContentIssueModel(
                    entity: x,
                    languageContentIssues: contentIssues.Where(y =>
                        y.SourceIssuePageId == issuePage.Id &&
                        y.IsRelated &&
                        y.SourceContent == x.SourceContent &&
                        y.ContentIssueType == x.ContentIssueType &&
                        y.SourcePropertyName == x.SourcePropertyName &&
                        y.GetEffectiveTargetContentId() == x.GetEffectiveTargetContentId() &&
                        y.TargetPropertyName == x.TargetPropertyName &&
                        y.OwnerContentId == x.OwnerContentId)))];

        return model;
    }

    /// <summary>
    /// Fills the navigation and paging fields first, so even the failure result keeps its id,
    /// neighbours and row number.
    /// </summary>
    private async Task<(bool Succeeded, IssuePageModel model)> CreateIssuePageModelBaseAsync(int totalCount, IssuePageProjected issuePage, IEnumerable<RelatedIssuePageProjected> relatedIssuePages = null) {
        var model = new IssuePageModel {
            ContentReferenceId = issuePage.ContentReferenceId,
            NextPageId = issuePage.NextId,
            PreviousPageId = issuePage.PreviousId,
            TotalCount = totalCount,
            RowNumber = issuePage.RowNumber,
            Id = issuePage.Id,
            PageName = issuePage.PageName
        };

        var loaderOptions = new LanguageSelector(issuePage.Language);
        // The page is loaded in the issue page's own language. A miss marks the model failed, and
        // callers then skip building its issues.
        if (!_contentLoader.TryGet(issuePage.GetContentReference(), loaderOptions, out IContent page)) {
            model.ErrorMessage = _localizationService.Translate(() => LocalizationResources.IssuePage.IssuePageNotFound);
            return (false, model);
        }

        string publicUrl = _urlHelper.GetPublicUrl(page.ContentLink, issuePage.Language);
        bool hasReadPermission = _contentAccessEvaluator.HasAccess(page, null, AccessLevel.Read);

        model.HasReadPermission = hasReadPermission;
        model.PublicUrl = publicUrl;
        // Without read access, the preview link falls back to the public URL.
        model.PreviewUrl = hasReadPermission ? _urlHelper.GetPreviewUrl(page.ContentLink, issuePage.Language) : publicUrl;
        model.EditorialUrl = _urlHelper.GetEditorialUrl(page.ContentLink, issuePage.Language);

        // The page's own language is listed first, followed by the related-language pages in the
        // order given.
        var languages = new List<IssuePageModel.IssuePageLanguageModel> {
            new() {
                Code = issuePage.Language,
                Name = GetDisplayName(issuePage.Language),
                IssuePageId = issuePage.Id
            }
        };

        if (relatedIssuePages != null) {
            foreach (RelatedIssuePageProjected aux in relatedIssuePages) {
                var lang = new IssuePageModel.IssuePageLanguageModel {
                    Code = aux.Language,
                    Name = GetDisplayName(aux.Language),
                    IssuePageId = aux.Id
                };

                languages.Add(lang);
            }

            // Languages is assigned only when a related list is passed, so with null the
            // own-language entry is dropped as well.
            model.Languages = languages;
        }

        return (true, model);
    }

    /// <summary>
    /// Returns early with an owner- or target-not-found message before any text, FAQ or permission
    /// is filled in.
    /// </summary>
    private IssuePageModel.ContentIssueModel ToContentIssueModel(ContentIssueProjected entity, IEnumerable<ContentIssueProjected> languageContentIssues = null, bool resolveDisplayName = true) {

        if (!TryBuildContentIssueModel(entity, resolveDisplayName, out IssuePageModel.ContentIssueModel model, out IContent ownerContent, out IContent targetContent)) {
            return model;
        }

        // Issues without a target property get neither current text nor FAQs. Only their base
        // fields and publish permission are filled.
        if (!string.IsNullOrWhiteSpace(entity.TargetPropertyName)) {
            if (entity.ContentIssueType != (int)ContentIssueType.Faq) {
                model.CurrentText = _contentIssueContentLoader.GetCurrentText(entity, ownerContent, targetContent);
            } else {
                // Loads the FAQs now stored in the CMS along with the converters able to map them.
                // The suggested FAQs are rebuilt from the stored suggestion text.
                List<FaqModel> contentIssueFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(entity, targetContent, out IReadOnlyList<IFaqModelConverter> converters);
                List<FaqModel> suggestedFaqs = FaqModelHelpers.DeserializeFaqList(entity.SuggestedText);

                // With no converter, the FAQ view models are left unset and a message explains
                // why.
                if (converters.Count == 0) {
                    model.Message = _localizationService.Translate(() => LocalizationResources.Faq.CannotResolveFaqModelConverter);
                } else {
                    model.Faqs = FaqModelHelpers.ConvertToViewModels(converters, suggestedFaqs, contentIssueFaqs);
                }

                // Non translatable shared blocks render only the requested language, so their related
                // languages are not listed.
                if ((!ContentIssueHelpers.IsSharedBlockContentIssue(entity) || ContentIssueHelpers.IsSharedBlockContentIssueTranslatable(_contentTypeRepository, entity.TargetPropertyName, entity.ContentTypeGuid))
                    && languageContentIssues != null) {
                    var relatedLanguageModels = new List<IssuePageModel.ContentIssueLanguageModel>();

                    foreach (ContentIssueProjected c in languageContentIssues) {
                        // Recursing without language rows and without caption resolution keeps the
                        // nesting to one level and skips caption lookups for the variants.
                        IssuePageModel.ContentIssueModel m = ToContentIssueModel(c, resolveDisplayName: false);

                        relatedLanguageModels.Add(new() {
                            Code = m.OwnerContentLanguage,
                            Name = m.OwnerContentLanguageDisplayName,
                            ItemCount = m.Faqs.Count(),
                            ContentIssueId = m.Id
                        });
                    }

                    model.Languages = relatedLanguageModels;
                }
            }
        }

        // Publish access is checked on the owner content. When it is missing, its message replaces
        // any earlier converter message.
        model.HasPublishPermission = _contentAccessEvaluator.HasAccess(ownerContent, null, AccessLevel.Publish);

        if (!model.HasPublishPermission) {
            model.Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.NoPublishPermission);
        }

        return model;
    }

    private bool TryBuildContentIssueModel(ContentIssueProjected entity, bool resolveDisplayName, out IssuePageModel.ContentIssueModel model, out IContent ownerContent, out IContent targetContent) {
        // PropertyName prefers the target property and falls back to the source property. For
        // example, an empty target and a source of "Title" gives "Title".
        model = new() {
            Id = entity.Id,
            Status = (ContentIssueStatus)entity.Status,
            SiteProfileId = entity.SiteProfileId,
            SuggestedText = entity.SuggestedText,
            ContentIssueType = (ContentIssueType)entity.ContentIssueType,
            PropertyName = string.IsNullOrWhiteSpace(entity.TargetPropertyName)
                ? entity.SourcePropertyName
                : entity.TargetPropertyName,
            GenerationType = entity.GenerationType.HasValue
                ? (GenerationType)entity.GenerationType.Value
                : null,
            OwnerContentLanguage = entity.OwnerContentLanguage,
            OwnerContentLanguageDisplayName = GetDisplayName(entity.OwnerContentLanguage),
            DisplayName = resolveDisplayName ? ResolveDisplayName(entity) : null,
            IssuePageId = entity.IssuePageId
        };

        // The out values are cleared first so both are defined on every early return.
        ownerContent = null;
        targetContent = null;

        if (!_contentIssueContentLoader.TryGetOwnerContent(entity, out ownerContent)) {
            model.Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.OwnerContentNotFound);
            return false;
        }

        // Example: owner 42 with effective target 42 reuses the owner, while target 57 is loaded
        // on its own and can fail with a separate message.
        if (entity.OwnerContentId == entity.GetEffectiveTargetContentId()) {
            // Every value stored for the Issue Page's own content refers to that content, so
            // there is no reason to load it a second time.
            targetContent = ownerContent;
        } else if (!_contentIssueContentLoader.TryGetTargetContent(entity, out targetContent)) {
            model.Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.TargetContentNotFound);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null for issues without a target property. Otherwise it reads through the
    /// per-instance cache, so repeated issues on the same type and property reuse the first lookup.
    /// </summary>
    internal string ResolveDisplayName(ContentIssueProjected entity) {
        if (string.IsNullOrWhiteSpace(entity.TargetPropertyName)) {
            return null;
        }

        var key = (entity.ContentTypeGuid, entity.TargetPropertyName);

        if (!_displayNames.TryGetValue(key, out string displayName)) {
            displayName = LoadDisplayName(entity.ContentTypeGuid, entity.TargetPropertyName);
            // A null caption is stored too, so a property without a caption is not looked up
            // again.
            _displayNames[key] = displayName;
        }

        return displayName;
    }

    private string LoadDisplayName(Guid contentTypeGuid, string targetPropertyName) {
        // A missing content type passes a null model type on. The caption callbacks then work with
        // a null type as well.
        ContentType contentType = _contentTypeRepository.Load(contentTypeGuid);

        // The first callback captions a property of the issue's own content type. The second loads
        // the given owner type first, for property paths that reach into another type. Both go
        // through GetEditorCaption.
        return ContentIssueHelpers.GetDisplayName(
            contentType?.ModelType,
            targetPropertyName,
            name => GetEditorCaption(name, () => ContentIssueHelpers.GetPropertyEditorDisplayName(contentType, _epiLocalizationService, name)),
            (ownerType, name) => GetEditorCaption(name, () =>
                ContentIssueHelpers.GetPropertyEditorDisplayName(_contentTypeRepository.Load(ownerType), _epiLocalizationService, name)));
    }

    internal string GetEditorCaption(string propertyName, Func<string> resolveCaption) {
        try {
            // The caption is resolved under the editor's UI culture, so labels match the editor's
            // language and not the request culture.
            return ContentIssueHelpers.WithUiCulture(GetEditorCulture(), resolveCaption);
        } catch (Exception ex) {
            // Any failure yields a null caption, and only the first one on this instance is
            // logged.
            if (!_captionFailureLogged) {
                _captionFailureLogged = true;
                _logger.LogWarning(ex, "Failed to resolve the caption of property {PropertyName}.", propertyName);
            }

            return null;
        }
    }

    /// <summary>
    /// The UI language of the editor reading the issue page. Resolved once and reused
    /// for every issue of the page.
    /// </summary>
    internal CultureInfo GetEditorCulture() {
        // Returns the cached value after the first call, even when that value is null.
        if (_editorCultureResolved) {
            return _editorCulture;
        }

        try {
            // An unknown language code raises ArgumentException and is ignored without logging.
            // Other failures are logged. Both leave the culture null.
            _editorCulture = CultureInfo.GetCultureInfo(_localizationService.GetUiLanguage());
        } catch (ArgumentException) {
            // Unknown editor language.
        } catch (Exception ex) {
            _logger.LogWarning(ex, "Failed to resolve the editor's UI language; captions use the current culture.");
        }

        // Set even after a failure, so resolution is attempted once per instance.
        _editorCultureResolved = true;
        return _editorCulture;
    }

    /// <summary>
    /// Turns a language code into the name given by CultureInfo.DisplayName. An invalid or null
    /// code makes the constructor throw, and then the raw code (or null) is returned unchanged.
    /// </summary>
    private string GetDisplayName(string languageCode) {
        try {
            return new CultureInfo(languageCode).DisplayName;
        } catch {
            return languageCode;
        }
    }
}
