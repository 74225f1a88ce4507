/*
 * Turns analyzer rule findings into response models for the sites the current user may see. Every
 * public method first asks the site profile service for the user's assessment sites, then reduces
 * that list to distinct non-empty profile and site ids. When those ids are missing, the method
 * returns an empty result without calling the analyzer client. Rule lists and summaries are mapped
 * straight from the analyzer data. Affected pages are also enriched with CMS titles and links,
 * then searched, sorted and paged in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using EPiServer;
using EPiServer.Core;
using LoaderOptions = EPiServer.Core.LoaderOptions;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.RuleResults;

internal sealed class AssessmentRuleResultService : IAssessmentRuleResultService
{
    /// <summary>
    /// Supplies the sites and profiles the user may see; the result decides which ids are sent to
    /// the analyzer.
    /// </summary>
    private readonly ISiteProfileService _siteProfileService;
    private readonly IAnalyzerAssessmentClient _analyzerAssessmentClient;
    /// <summary>
    /// Builds the public and editing links, and is only used for pages whose content could be
    /// loaded.
    /// </summary>
    private readonly OptimizelyUrlHelper _urlHelper;
    private readonly IContentLoader _contentLoader;

    public AssessmentRuleResultService(
        ISiteProfileService siteProfileService,
        IAnalyzerAssessmentClient analyzerAssessmentClient,
        OptimizelyUrlHelper urlHelper,
        IContentLoader contentLoader)
    {
        _siteProfileService = siteProfileService;
        _analyzerAssessmentClient = analyzerAssessmentClient;
        _urlHelper = urlHelper;
        _contentLoader = contentLoader;
    }

    public async Task<ListAssessmentRuleResultsResponse> ListAsync(ListAssessmentRuleResultsRequest request, CancellationToken cancellationToken = default)
    {
        IEnumerable<AssessmentSiteProjected> siteProfiles = await _siteProfileService.GetUserAssessmentSiteProfilesAsync(request.SiteDefinitionId, request.Language, cancellationToken);
        // Empty Guids are dropped and repeated ids are collapsed, so each profile is sent once
        // even when several entries share it.
        Guid[] siteProfileIds = siteProfiles.Select(profile => profile.SiteProfileId).Where(id => id != Guid.Empty).Distinct().ToArray();
        Guid[] siteIds = siteProfiles.Select(profile => profile.SiteDefinitionId).Where(id => id != Guid.Empty).Distinct().ToArray();
        // Site scope only needs site ids, while every other scope also needs at least one profile
        // id; otherwise an empty list is returned and the analyzer is not queried.
        if (siteIds.Length == 0 || (request.Scope != AssessmentRuleResultScope.Site && siteProfileIds.Length == 0))
        {
            return new ListAssessmentRuleResultsResponse { Data = [] };
        }

        IReadOnlyCollection<AnalyzerRuleResult> ruleResults = await _analyzerAssessmentClient.GetRuleResultsAsync(siteProfileIds, siteIds, request.AssessmentType, request.Scope, request.Language, cancellationToken);
        // Numeric category, severity, difficulty and responsibility codes are cast to their enums,
        // and a missing difficulty or responsibility stays null instead of becoming the enum's
        // zero value.
        return new ListAssessmentRuleResultsResponse
        {
            Data = ruleResults.Select(result => new AssessmentRuleResultModel
            {
                SiteDefinitionId = result.SiteDefinitionId,
                AssessmentRuleId = result.AssessmentRuleId,
                RuleId = result.RuleId,
                Category = (AssessmentCategory)result.Category,
                Severity = (AssessmentSeverity)result.Severity,
                Priority = result.Priority,
                Difficulty = result.Difficulty.HasValue ? (AssessmentDifficulty)result.Difficulty.Value : null,
                Title = result.Title,
                SiteIssueDetails = result.SiteIssueDetails,
                Standard = result.Standard,
                StandardLevel = result.StandardLevel,
                Responsibility = result.Responsibility.HasValue ? (AssessmentResponsibility)result.Responsibility.Value : null,
                AffectedPageCount = result.AffectedPageCount,
                CheckCount = result.CheckCount
            }).ToList()
        };
    }

    public async Task<AssessmentRuleResultSummaryModel> GetSummaryAsync(GetAssessmentRuleResultSummaryRequest request, CancellationToken cancellationToken = default)
    {
        IEnumerable<AssessmentSiteProjected> siteProfiles = await _siteProfileService.GetUserAssessmentSiteProfilesAsync(request.SiteDefinitionId, request.Language, cancellationToken);
        Guid[] siteProfileIds = siteProfiles.Select(profile => profile.SiteProfileId).Where(id => id != Guid.Empty).Distinct().ToArray();
        Guid[] siteIds = siteProfiles.Select(profile => profile.SiteDefinitionId).Where(id => id != Guid.Empty).Distinct().ToArray();
        // The same guard as in ListAsync, so a summary with every count at its default comes back
        // when there is nothing to query.
        if (siteIds.Length == 0 || (request.Scope != AssessmentRuleResultScope.Site && siteProfileIds.Length == 0))
        {
            return new AssessmentRuleResultSummaryModel();
        }

        AnalyzerRuleSummary summary = await _analyzerAssessmentClient.GetRuleSummaryAsync(siteProfileIds, siteIds, request.AssessmentType, request.Scope, request.Language, cancellationToken);
        // Every count is copied one to one from the analyzer summary and grouped into issue, page,
        // priority and responsibility blocks; nothing is recalculated here.
        return new AssessmentRuleResultSummaryModel
        {
            IssueCount = new AssessmentIssueCountModel
            {
                Total = summary.TotalIssueCount,
                Errors = summary.ErrorCount,
                Warnings = summary.WarningCount
            },
            CheckCount = summary.CheckCount,
            PagesWithErrors = new AssessmentPagesWithErrorsModel
            {
                Count = summary.ErrorPageCount,
                Total = summary.TotalPageCount
            },
            ByPriority = new AssessmentPrioritySummaryModel
            {
                Critical = summary.CriticalCount,
                High = summary.HighCount,
                Medium = summary.MediumCount,
                Low = summary.LowCount
            },
            ByResponsibility = new AssessmentResponsibilitySummaryModel
            {
                ContentEditing = summary.ContentEditingCount,
                Development = summary.DevelopmentCount,
                VisualDesign = summary.VisualDesignCount,
                UxDesign = summary.UxDesignCount
            }
        };
    }

    public async Task<ListAssessmentRuleAffectedPagesResponse> ListAffectedPagesAsync(ListAssessmentRuleAffectedPagesRequest request, CancellationToken cancellationToken = default)
    {
        IEnumerable<AssessmentSiteProjected> siteProfiles = await _siteProfileService.GetUserAssessmentSiteProfilesAsync(request.SiteDefinitionId, request.Language, cancellationToken);
        Guid[] siteProfileIds = siteProfiles.Select(profile => profile.SiteProfileId).Where(id => id != Guid.Empty).Distinct().ToArray();
        // Affected pages are looked up by profile only, so no site-id check is made here.
        if (siteProfileIds.Length == 0)
        {
            // The empty response still echoes the requested page and page size, each raised to at
            // least 1.
            return new ListAssessmentRuleAffectedPagesResponse
            {
                Data = [],
                Pagination = new PaginationData
                {
                    Page = Math.Max(1, request.Page),
                    ItemsPerPage = Math.Max(1, request.ItemsPerPage),
                    TotalCount = 0
                }
            };
        }

        IReadOnlyCollection<AnalyzerAffectedPage> affectedPages = await _analyzerAssessmentClient.GetAffectedPagesAsync(siteProfileIds, request.AssessmentRuleId, request.AssessmentType, request.Scope, request.Language, cancellationToken);
        List<AssessmentRuleAffectedPageModel> items = affectedPages.Select(page =>
        {
            // A null reference is parsed as an empty string, so it fails to parse and the row
            // keeps the analyzer's page name with empty links.
            bool hasReference = ContentReference.TryParse(page.ContentReference ?? string.Empty, out ContentReference contentReference);
            IContent? content = null;
            // Content is loaded in the page's own language; when parsing or loading fails, both
            // URLs stay empty and the title falls back to PageName.
            bool foundContent = hasReference && _contentLoader.TryGet(contentReference, new LanguageSelector(page.Language), out content);
            return new AssessmentRuleAffectedPageModel
            {
                IssuePageId = page.IssuePageId,
                ContentReference = page.ContentReference,
                Language = page.Language,
                Url = foundContent ? _urlHelper.GetPublicUrl(contentReference, page.Language) : string.Empty,
                EditorialUrl = foundContent ? _urlHelper.GetEditorialUrl(contentReference, page.Language) : string.Empty,
                Title = foundContent && content is not null ? content.Name : page.PageName,
                CheckCount = page.CheckCount
            };
        }).ToList();

        string? searchText = request.SearchText?.Trim();
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            // Matching ignores case and checks both title and public URL; a page whose content was
            // not found has an empty URL, so only its title can match.
            items = items.Where(item => item.Title.Contains(searchText, StringComparison.OrdinalIgnoreCase) || item.Url.Contains(searchText, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        // Sorting happens after filtering and before paging, so TotalCount and the page contents
        // reflect the filtered, ordered list.
        items = SortAffectedPages(items, request.SortBy, request.SortDesc).ToList();
        int page = Math.Max(1, request.Page);
        // A page size of zero or less falls back to 10, while a page number below 1 is raised to
        // 1.
        int itemsPerPage = request.ItemsPerPage > 0 ? request.ItemsPerPage : 10;
        // The offset is computed in long and capped at int.MaxValue, so a huge page number gives
        // an empty page instead of overflowing; for example, page 3 with 10 per page skips 20
        // items.
        int skip = (int)Math.Min((long)(page - 1) * itemsPerPage, int.MaxValue);
        List<AssessmentRuleAffectedPageModel> pageItems = items.Skip(skip).Take(itemsPerPage).ToList();
        return new ListAssessmentRuleAffectedPagesResponse
        {
            Data = pageItems,
            Pagination = new PaginationData
            {
                Page = page,
                ItemsPerPage = itemsPerPage,
                TotalCount = items.Count
            }
        };
    }

    private static IEnumerable<AssessmentRuleAffectedPageModel> SortAffectedPages(IEnumerable<AssessmentRuleAffectedPageModel> items, string? sortBy, bool sortDesc)
    {
        // The sort key is compared without regard to case: only "checkcount" sorts by check count,
        // and any other value, including null, sorts by title ignoring case.
        IOrderedEnumerable<AssessmentRuleAffectedPageModel> sorted = sortBy?.ToLowerInvariant() == "checkcount"
            ? items.OrderBy(item => item.CheckCount)
            : items.OrderBy(item => item.Title, StringComparer.OrdinalIgnoreCase);
        // Descending order reverses the ascending result, so items with equal keys also come out
        // in reverse of their input order.
        return sortDesc ? sorted.Reverse() : sorted;
    }
}
