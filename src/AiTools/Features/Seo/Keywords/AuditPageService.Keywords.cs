/*
 * Builds one page of audited pages for the keyword list view. Each page carries its primary
 * keyword, a filtered set of other keywords, and its current CMS title and public URL. An optional
 * search text is first turned into content references by the page filter service, and these
 * restrict the repository's paginated query. Keywords for the whole page of results are fetched in
 * one call and grouped by audit page id. ToModel then joins each audit page to its group and to
 * its loaded content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using EPiServer;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords;

internal class AuditPageService : IAuditPageService
{
    private IAuditPageRepository _auditPageRepository;
    private ITargetKeywordRepository _targetKeywordRepository;
    private IContentLoader _contentLoader;
    private OptimizelyUrlHelper _urlHelper;
    private IPageFilterService _pageFilterService;

    public AuditPageService(
        IAuditPageRepository auditPageRepository,
        ITargetKeywordRepository targetKeywordRepository,
        IContentLoader contentLoader,
        OptimizelyUrlHelper urlHelper,
        IPageFilterService pageFilterService)
    {
        _auditPageRepository = auditPageRepository;
        _targetKeywordRepository = targetKeywordRepository;
        _contentLoader = contentLoader;
        _urlHelper = urlHelper;
        _pageFilterService = pageFilterService;
    }

    public async Task<AuditPageModels.ListTargetKeywordAuditPagesResponse> ListTargetKeywordAuditPagesAsync(
        AuditPageModels.ListTargetKeywordAuditPagesInput input,
        CancellationToken cancellationToken = default)
    {
        // Blank search text passes null references, so no URL filter is applied. The site id is
        // passed as null when it is not a valid Guid.
        IEnumerable<ContentReference>? contentReferences = string.IsNullOrWhiteSpace(input.SearchText)
            ? null
            : await _pageFilterService.FilterByUrlAsync(input.SearchText, GetSiteDefinitionId(input.SiteDefinitionId), input.Language);

        (List<AuditPageProjected> auditPages, var pagination) = await _auditPageRepository.PaginateTargetKeywordAuditPagesAsync(
            input.Language!,
            input,
            contentReferences,
            cancellationToken);

        // The keyword query is skipped when the page of results is empty, so the dictionary below
        // is then built from an empty list.
        var targetKeywords = auditPages.Count == 0
            ? new List<TargetKeywordAuditPageProjected>()
            : await _targetKeywordRepository.GetManyProjectedAsync(auditPages.Select(x => x.Id), cancellationToken);

        // Groups keywords by audit page and keeps only those with Priority 1, ordered by
        // SortOrder. An audit page whose keywords all have another priority still gets an entry,
        // and that entry holds an empty list.
        var keywordsByAuditPageId = targetKeywords
            .GroupBy(x => x.AuditPageId)
            .ToDictionary(
                x => x.Key,
                x => x.Where(y => y.Priority == 1)
                    .OrderBy(y => y.Priority)
                    .ThenBy(y => y.SortOrder)
                    .Select(y => new TargetKeywordProjected
                    {
                        Id = y.Id,
                        Keyword = y.Keyword,
                        Priority = y.Priority
                    })
                    .ToList());

        return new AuditPageModels.ListTargetKeywordAuditPagesResponse
        {
            Data = auditPages.Select(x => ToModel(x, keywordsByAuditPageId)).ToList(),
            Pagination = pagination
        };
    }

    private AuditPageModels.AuditPageModel ToModel(
        AuditPageProjected auditPage,
        IReadOnlyDictionary<Guid, List<TargetKeywordProjected>> keywordsByAuditPageId)
    {
        var contentReference = auditPage.GetContentReference();
        // The primary keyword comes from fields already on the projection, not from the fetched
        // keywords. A missing text becomes empty and a missing priority becomes the enum default.
        var model = new AuditPageModels.AuditPageModel
        {
            ContentId = auditPage.ContentId,
            Language = auditPage.Language,
            ProviderName = auditPage.ProviderName,
            PrimaryTargetKeyword = auditPage.PrimaryTargetKeywordId == null
                ? null
                : new TargetKeywordProjected
                {
                    Id = auditPage.PrimaryTargetKeywordId.Value,
                    Keyword = auditPage.PrimaryTargetKeywordText ?? string.Empty,
                    Priority = auditPage.PrimaryTargetKeywordPriority ?? default
                },
            SecondaryTargetKeywords = keywordsByAuditPageId.TryGetValue(auditPage.Id, out var keywords) ? keywords : new List<TargetKeywordProjected>()
        };

        // Without a language, or when the content cannot be loaded in that language, the model is
        // returned with Title and Url unset. The page still appears in the list.
        if (auditPage.Language is null || !_contentLoader.TryGet(contentReference, new LanguageSelector(auditPage.Language), out IContent content))
        {
            return model;
        }

        model.Title = content.Name;
        model.Url = _urlHelper.GetPublicUrl(content.ContentLink, auditPage.Language);

        return model;
    }

    /// <summary>
    /// Returns null for null, empty or malformed ids such as "abc" instead of throwing.
    /// </summary>
    private static Guid? GetSiteDefinitionId(string? siteDefinitionId)
    {
        return Guid.TryParse(siteDefinitionId, out var value) ? value : null;
    }
}
