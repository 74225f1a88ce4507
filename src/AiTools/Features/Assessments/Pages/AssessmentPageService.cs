/*
 * Serves a list, a detail view and a delete action for scored page assessments, each limited to
 * the site profiles the current user may see for a site and language. Listing loads the allowed
 * profiles, drops external or unknown sites, and asks the paged analyzer client for one page of
 * latest assessments scoped to those site and language pairs. It then joins each row to its local
 * issue page record and its CMS content to build the models. Details and delete authorise against
 * the stored issue page when one exists, or against the analyzer result's own site and language
 * when it does not. Details then turns the latest result's checks into sorted checks, rule groups,
 * category scores, a summary, a next action and a score trend.
 */
using System.Security.Principal;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

internal sealed class AssessmentPageService : IAssessmentPageService
{
    /// <summary>
    /// A principal with an empty name in the Everyone and Anonymous roles, shared by all calls,
    /// used by IsCmsPageAvailable to ask whether a logged-out visitor could read a page.
    /// </summary>
    private static readonly IPrincipal _publicVisitor = new GenericPrincipal(new GenericIdentity(string.Empty), ["Everyone", "Anonymous"]);
    private readonly ISiteProfileService _siteProfileService;
    private readonly ISiteProvider _siteProvider;
    private readonly IIssuePageRepository _issuePageRepository;
    private readonly IAnalyzerAssessmentClient _analyzerAssessmentClient;
    /// <summary>
    /// The paged client serves only the list; the other client serves delete, the latest result and
    /// score history.
    /// </summary>
    private readonly IPagedAnalyzerAssessmentClient _pagedAnalyzerAssessmentClient;
    private readonly IContentLoader _contentLoader;
    private readonly OptimizelyUrlHelper _urlHelper;
    private readonly DorvatixOptions _options;
    private readonly IPublishedStateAssessor _publishedStateAssessor;
    private readonly IContentAccessEvaluator _contentAccessEvaluator;

    public AssessmentPageService(
        ISiteProfileService siteProfileService,
        ISiteProvider siteProvider,
        IIssuePageRepository issuePageRepository,
        IAnalyzerAssessmentClient analyzerAssessmentClient,
        IPagedAnalyzerAssessmentClient pagedAnalyzerAssessmentClient,
        IContentLoader contentLoader,
        OptimizelyUrlHelper urlHelper,
        DorvatixOptions options,
        IPublishedStateAssessor publishedStateAssessor,
        IContentAccessEvaluator contentAccessEvaluator)
    {
        _siteProfileService = siteProfileService;
        _siteProvider = siteProvider;
        _issuePageRepository = issuePageRepository;
        _analyzerAssessmentClient = analyzerAssessmentClient;
        _pagedAnalyzerAssessmentClient = pagedAnalyzerAssessmentClient;
        _contentLoader = contentLoader;
        _urlHelper = urlHelper;
        _options = options;
        _publishedStateAssessor = publishedStateAssessor;
        _contentAccessEvaluator = contentAccessEvaluator;
    }

    public async Task<ListAssessmentPagesResponse> ListAsync(ListAssessmentPagesRequest request, CancellationToken cancellationToken = default)
    {
        // The user's allowed profiles, narrowed by the optional site and language in the request;
        // an empty set ends the call with an empty page before any site or analyzer lookup.
        List<AssessmentSiteProjected> siteProfiles = (await _siteProfileService.GetUserAssessmentSiteProfilesAsync(request.SiteDefinitionId, request.Language, cancellationToken)).ToList();
        if (siteProfiles.Count == 0)
        {
            return CreateResponse([], 0, request);
        }

        // Only non-external sites count, and profiles pointing at sites missing from this map are
        // removed. This keeps every site id that ListPagedAsync later looks up with the indexer
        // present as a key.
        Dictionary<Guid, Dorvatix.CMS.AiAssistant.AiTools.Sites.Site> sites = (await _siteProvider.GetAllAsync()).Where(site => !site.IsExternal).ToDictionary(site => site.Id);
        siteProfiles = siteProfiles.Where(profile => sites.ContainsKey(profile.SiteDefinitionId)).ToList();
        if (siteProfiles.Count == 0)
        {
            return CreateResponse([], 0, request);
        }

        return await ListPagedAsync(request, siteProfiles, sites, _pagedAnalyzerAssessmentClient, cancellationToken);
    }

    public async Task<bool> DeleteAsync(Guid issuePageId, DeleteAssessmentPageRequest request, CancellationToken cancellationToken = default)
    {
        // Every part of the scope is required: a non-empty page id, a non-empty site id and a
        // non-blank language, otherwise nothing is deleted and false is returned.
        if (issuePageId == Guid.Empty || request.SiteDefinitionId is not { } siteDefinitionId || siteDefinitionId == Guid.Empty || string.IsNullOrWhiteSpace(request.Language))
        {
            return false;
        }

        // The site must still exist and must not be external before any profile lookup is made.
        if (!(await _siteProvider.GetAllAsync()).Any(site => !site.IsExternal && site.Id == siteDefinitionId))
        {
            return false;
        }

        // Trimmed once so the profile query and the delete call both receive the same language
        // text.
        string language = request.Language.Trim();
        List<AssessmentSiteProjected> allowedProfiles = (await _siteProfileService.GetUserAssessmentSiteProfilesAsync(siteDefinitionId, language, cancellationToken)).ToList();
        if (allowedProfiles.Count == 0)
        {
            return false;
        }

        IssuePage? page = await _issuePageRepository.GetByIdAsync(issuePageId, cancellationToken);
        if (page is not null)
        {
            // With a local record, one allowed profile must match the record's site profile and
            // the requested site, and the record's language must equal both the profile's and the
            // requested one, ignoring case. A record stored for another language therefore blocks
            // deletion even when the user can see that site.
            bool authorized = allowedProfiles.FirstOrDefault(profile =>
                profile.SiteProfileId == page.SiteProfileId &&
                profile.SiteDefinitionId == siteDefinitionId &&
                string.Equals(profile.Language, page.Language, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(page.Language, language, StringComparison.OrdinalIgnoreCase)) is not null;

            if (!authorized)
            {
                return false;
            }
        }
        else if (!allowedProfiles.Any(profile => profile.SiteDefinitionId == siteDefinitionId && string.Equals(profile.Language, language, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        // Returns true once the delete call completes; the result does not show whether any
        // assessments were actually removed.
        await _analyzerAssessmentClient.DeleteByIssuePageIdAsync(issuePageId, siteDefinitionId, language, cancellationToken);

        return true;
    }

    private async Task<ListAssessmentPagesResponse> ListPagedAsync(
        ListAssessmentPagesRequest request,
        IReadOnlyCollection<AssessmentSiteProjected> siteProfiles,
        IReadOnlyDictionary<Guid, Dorvatix.CMS.AiAssistant.AiTools.Sites.Site> sites,
        IPagedAnalyzerAssessmentClient pagedAnalyzerAssessmentClient,
        CancellationToken cancellationToken)
    {
        // Deduplicates profiles by site and trimmed language, ignoring case, keeping the first
        // one; profiles with an empty site id or blank language are dropped. The same keyed map
        // later turns analyzer rows back into profiles.
        Dictionary<string, AssessmentSiteProjected> profilesByKey = siteProfiles
            .Where(profile => profile.SiteDefinitionId != Guid.Empty && !string.IsNullOrWhiteSpace(profile.Language))
            .GroupBy(profile => BuildProfileKey(profile.SiteDefinitionId, profile.Language), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        // One scope per distinct site and language pair, so the analyzer only returns rows the
        // user may see.
        AnalyzerPageScope[] pageScopes = profilesByKey.Values
            .Select(profile => new AnalyzerPageScope(profile.SiteDefinitionId, profile.Language.Trim()))
            .ToArray();

        // Every id here is a key in sites, because ListAsync removed profiles whose site was
        // missing.
        Guid[] siteIds = siteProfiles
            .Select(profile => profile.SiteDefinitionId)
            .Where(id => id != Guid.Empty)
            .Distinct()
            .ToArray();

        string? searchText = request.SearchText?.Trim();
        // Site names are known here rather than in the analyzer rows, so the ids of sites whose
        // name contains the search text are passed along with the text itself; a blank search
        // passes an empty list.
        Guid[] matchingSearchSiteIds = string.IsNullOrWhiteSpace(searchText)
            ? []
            : siteIds.Where(id => sites[id].Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)).ToArray();
        // Sites ordered by name ignoring case, then by id, so two sites with the same name still
        // get a fixed order; sent together with the default sort key siteName.
        Guid[] sortedSiteIds = siteIds
            .OrderBy(id => sites[id].Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(id => id)
            .ToArray();
        // Same paging defaults as CreateResponse: a page below 1 becomes 1 and a non-positive size
        // becomes 10, so a request with page 0 and size -5 asks for page 1 of 10 rows.
        int page = Math.Max(1, request.Page);
        int itemsPerPage = request.ItemsPerPage > 0 ? request.ItemsPerPage : 10;
        PagedAnalyzerAssessmentResult analyzerPage = await pagedAnalyzerAssessmentClient.ListLatestPageAsync(
            pageScopes,
            request.AssessmentType,
            searchText,
            string.IsNullOrWhiteSpace(request.SortBy) ? "siteName" : request.SortBy,
            request.SortDesc,
            page,
            itemsPerPage,
            matchingSearchSiteIds,
            sortedSiteIds,
            cancellationToken);
        // Rows without an issue page id, or whose site and language do not map back to an allowed
        // profile, are dropped. TotalCount still comes from the analyzer, so Data can hold fewer
        // rows than the count suggests.
        List<(AnalyzerAssessmentListItem Result, AssessmentSiteProjected? Profile)> resultsWithProfiles = analyzerPage.Items
            .Where(result => result.IssuePageId.HasValue && result.IssuePageId.Value != Guid.Empty)
            .Select(result => (
                Result: result,
                Profile: result.SiteDefinitionId is { } siteDefinitionId && siteDefinitionId != Guid.Empty && !string.IsNullOrWhiteSpace(result.Language) && profilesByKey.TryGetValue(BuildProfileKey(siteDefinitionId, result.Language!), out var profile)
                    ? profile
                    : null))
            .Where(item => item.Profile is not null)
            .ToList();
        Guid[] issuePageIds = resultsWithProfiles
            .Select(item => item.Result.IssuePageId!.Value)
            .Distinct()
            .ToArray();
        // All issue page records for the page are loaded in one call, then indexed by id.
        List<IssuePage> pageRecords = await _issuePageRepository.GetByIdsAsync(issuePageIds, cancellationToken);
        Dictionary<Guid, IssuePage> issuePagesById = pageRecords.ToDictionary(pageItem => pageItem.Id);
        List<AssessmentPageModel> data = resultsWithProfiles
            .Select(item =>
            {
                AnalyzerAssessmentListItem assessment = item.Result;
                AssessmentSiteProjected profile = item.Profile!;
                Dorvatix.CMS.AiAssistant.AiTools.Sites.Site site = sites[profile.SiteDefinitionId];

                // A record is used only when it exists and belongs to the same site profile as the
                // row; otherwise the model is built from the analyzer row alone. Each model gets a
                // single assessment, so it carries a score for that row's type only and null for
                // the other types.
                return issuePagesById.TryGetValue(assessment.IssuePageId!.Value, out IssuePage? issuePage) && issuePage.SiteProfileId == profile.SiteProfileId
                    ? CreateModel(profile, site, issuePage, [assessment])
                    : CreateMissingIssuePageModel(profile, site, [assessment]);
            })
            .ToList();

        return new ListAssessmentPagesResponse
        {
            Data = data,
            Pagination = new PaginationData
            {
                Page = page,
                ItemsPerPage = itemsPerPage,
                TotalCount = analyzerPage.TotalCount
            }
        };
    }

    private static string BuildProfileKey(Guid siteDefinitionId, string language)
    {
        // Site id in N format, which is 32 hex digits without hyphens, then a colon and the
        // trimmed language. The maps use a case-insensitive comparer, so " EN " and "en" for one
        // site give the same key.
        return $"{siteDefinitionId:N}:{language.Trim()}";
    }

    public async Task<AssessmentPageDetailsModel?> GetDetailsAsync(GetAssessmentPageDetailsRequest request, CancellationToken cancellationToken = default)
    {
        // An undefined assessment type or a missing or empty page id yields null, the same outcome
        // as not found.
        if (!Enum.IsDefined(typeof(AssessmentType), request.AssessmentType))
        {
            return null;
        }

        if (request.IssuePageId is not { } issuePageId || issuePageId == Guid.Empty)
        {
            return null;
        }

        IssuePage? page = await _issuePageRepository.GetByIdAsync(issuePageId, cancellationToken);
        Guid siteDefinitionId;
        string language;
        string? providerName;
        int contentId;
        string title;
        string publicUrl;
        string editorialUrl;

        AnalyzerAssessmentResult? result;
        if (page is not null)
        {
            // With a local record, the user's profiles are fetched with the request's optional
            // filters, and the one matching the record's site profile decides access.
            AssessmentSiteProjected? profile = (await _siteProfileService.GetUserAssessmentSiteProfilesAsync(request.SiteDefinitionId, request.Language, cancellationToken))
                .ToList()
                .FirstOrDefault(x => x.SiteProfileId == page.SiteProfileId);
            // Any filter given in the request must agree with the record: the site with the
            // profile's site, and the language and provider with the record's values, ignoring
            // case. A mismatch is reported as not found.
            if (profile is null ||
                profile.SiteDefinitionId == Guid.Empty ||
                request.SiteDefinitionId is not null && request.SiteDefinitionId.Value != profile.SiteDefinitionId ||
                !string.IsNullOrWhiteSpace(request.Language) && !string.Equals(request.Language, page.Language, StringComparison.OrdinalIgnoreCase) ||
                !string.IsNullOrWhiteSpace(request.ProviderName) && !string.Equals(request.ProviderName, page.ProviderName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            siteDefinitionId = profile.SiteDefinitionId;
            language = page.Language;
            providerName = page.ProviderName;
            contentId = page.ContentReferenceId;

            ContentReference contentReference = page.GetContentReference();
            // Unlike the list, URLs here need only the content to load in the page language;
            // published state and anonymous access are not checked. The title falls back to the
            // stored page name.
            bool contentLoaded = _contentLoader.TryGet(contentReference, new LanguageSelector(language), out IContent? content);
            title = contentLoaded && content is not null ? content.Name : page.PageName;
            publicUrl = contentLoaded ? _urlHelper.GetPublicUrl(contentReference, language) : string.Empty;
            editorialUrl = contentLoaded ? _urlHelper.GetEditorialUrl(contentReference, language) : string.Empty;
            // May be null when the page has no result of this type yet; the model then shows the
            // notScanned status with no checks.
            result = await _analyzerAssessmentClient.GetLatestAsync(page.Id, request.AssessmentType, cancellationToken);
        }
        else
        {
            // Without a local record, the analyzer result is the only source of site and language.
            // A result that names a different issue page is rejected.
            result = await _analyzerAssessmentClient.GetLatestAsync(issuePageId, request.AssessmentType, cancellationToken);
            if (result is null || result.IssuePageId.HasValue && result.IssuePageId.Value != issuePageId)
            {
                return null;
            }

            AssessmentSiteProjected? profile = await ResolveAuthorizedProfileForMissingPageAsync(request, result, cancellationToken);
            if (profile is null)
            {
                return null;
            }

            siteDefinitionId = profile.SiteDefinitionId;
            // Not null here, because ResolveAuthorizedProfileForMissingPageAsync rejects results
            // with a blank language.
            language = result.Language!;
            ContentReference? contentReference = ParseContentReference(result.ContentReference);
            providerName = contentReference?.ProviderName;
            // The provider comes from the stored content reference. If that reference is missing
            // or cannot be parsed, the provider is null and any provider filter in the request
            // fails.
            if (!string.IsNullOrWhiteSpace(request.ProviderName) && !string.Equals(request.ProviderName, providerName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            contentId = contentReference?.ID ?? 0;

            IContent? content = null;
            bool contentLoaded = contentReference is not null && _contentLoader.TryGet(contentReference, new LanguageSelector(language), out content);
            // Falls back through the stored page name, the stored URL and the page id text, taking
            // the first that is not blank.
            title = contentLoaded && content is not null
                ? content.Name
                : FirstNonEmpty(result.PageName, result.Url, issuePageId.ToString());
            publicUrl = contentLoaded && contentReference is not null
                ? _urlHelper.GetPublicUrl(contentReference, language)
                : result.Url ?? string.Empty;
            editorialUrl = contentLoaded && contentReference is not null
                ? _urlHelper.GetEditorialUrl(contentReference, language)
                : string.Empty;
        }

        // Checked after both branches, so details are never built for a site that is external or
        // no longer exists.
        bool siteExists = (await _siteProvider.GetAllAsync()).Any(x => !x.IsExternal && x.Id == siteDefinitionId);
        if (!siteExists)
        {
            return null;
        }

        IReadOnlyCollection<AnalyzerScoreHistoryPoint> history = await _analyzerAssessmentClient.GetScoreHistoryAsync(issuePageId, request.AssessmentType, cancellationToken);
        // Falls back to the page id when there is no result or it has no Id; this becomes the
        // prefix of each check Id.
        string resultId = result?.Id ?? issuePageId.ToString();
        // Site-scoped checks are excluded. Indexes are assigned after that filter but before
        // sorting, so a check's Id stays the same however the list is ordered. The checks are then
        // sorted by severity, highest first, and a missing priority sorts as 0.
        List<AssessmentPageCheckModel> checks = result is null
            ? []
            : result.Checks
                .Where(check => !string.Equals(check.IssueScope, "site", StringComparison.OrdinalIgnoreCase))
                .Select((check, index) => MapCheck(check, request.AssessmentType, resultId, index))
                .OrderByDescending(check => check.Severity)
                .ThenByDescending(check => check.Priority ?? 0)
                .ToList();
        List<AssessmentPageRuleResultModel> ruleResults = BuildRuleResults(checks);

        // Null when there is no result or it carries no score; ScoreDelta is computed only when
        // both this and the previous score exist, so scores 72 and 65 give 7.
        int? score = result?.Score is { } analyzerScore ? analyzerScore.ConvertToInt() : null;
        List<AssessmentPageScoreHistoryPointModel> scoreHistory = ToScoreHistory(history);
        int? previousScore = GetPreviousScore(scoreHistory, result?.ScannedAtUtc);
        return new AssessmentPageDetailsModel
        {
            IssuePageId = issuePageId,
            InspectorBaseUrl = _options.AiAssistantOptions.AnalyzerApiBasePath,
            Url = publicUrl,
            EditorialUrl = editorialUrl,
            Title = title,
            SiteDefinitionId = siteDefinitionId,
            ContentId = contentId,
            Language = language,
            ProviderName = providerName,
            AssessmentType = request.AssessmentType,
            Assessment = new AssessmentPageAssessmentModel
            {
                AssessmentType = request.AssessmentType,
                Score = score,
                ResultId = result?.Id,
                Status = GetAssessmentStatus(result),
                ScannedAt = result?.ScannedAtUtc,
                ErrorMessage = result?.ErrorMessage,
                OccurrencesAvailable = result is not null,
                Checks = checks
            },
            Summary = BuildSummary(checks),
            RuleResults = ruleResults,
            Categories = BuildCategories(checks),
            ScoreHistory = scoreHistory,
            PreviousScore = previousScore,
            ScoreDelta = score is not null && previousScore is not null ? score.Value - previousScore.Value : null,
            NextAction = BuildNextAction(checks),
        };
    }

    private async Task<AssessmentSiteProjected?> ResolveAuthorizedProfileForMissingPageAsync(
        GetAssessmentPageDetailsRequest request,
        AnalyzerAssessmentResult result,
        CancellationToken cancellationToken)
    {
        // Both the result's site and its language are required. Any site or language given in the
        // request must equal the result's values, language ignoring case.
        if (result.SiteDefinitionId is null ||
            result.SiteDefinitionId.Value == Guid.Empty ||
            string.IsNullOrWhiteSpace(result.Language) ||
            request.SiteDefinitionId is not null && request.SiteDefinitionId.Value != result.SiteDefinitionId.Value ||
            !string.IsNullOrWhiteSpace(request.Language) && !string.Equals(request.Language, result.Language, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        IEnumerable<AssessmentSiteProjected> profiles = await _siteProfileService.GetUserAssessmentSiteProfilesAsync(
            result.SiteDefinitionId.Value,
            result.Language,
            cancellationToken);

        // Profiles are queried for the result's own site and language, and one must match both, so
        // deleted local records cannot widen access beyond what the profile service grants.
        return profiles.FirstOrDefault(profile =>
            profile.SiteDefinitionId == result.SiteDefinitionId.Value &&
            string.Equals(profile.Language, result.Language, StringComparison.OrdinalIgnoreCase));
    }

    private static ContentReference? ParseContentReference(string? value)
    {
        // Null for blank text or text that ContentReference.TryParse rejects.
        return string.IsNullOrWhiteSpace(value) || !ContentReference.TryParse(value, out ContentReference? contentReference)
            ? null
            : contentReference;
    }

    private static string FirstNonEmpty(params string?[] values)
    {
        // Returns an empty string when every value is null or whitespace.
        return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? string.Empty;
    }

    private bool IsCmsPageAvailable(ContentReference contentReference, string language, IContent content)
    {
        // Counts as available only when the content is a page, is published, and can be read by
        // the anonymous principal. The last requirement is a non-blank public URL for the
        // language, so all four must hold.
        if (content is not PageData ||
            !_publishedStateAssessor.IsPublished(content, PublishedStateCondition.None) ||
            !_contentAccessEvaluator.HasAccess(content, _publicVisitor, AccessLevel.Read))
        {
            return false;
        }

        return !string.IsNullOrWhiteSpace(_urlHelper.GetPublicUrl(contentReference, language));
    }

    private static AssessmentPageModel CreateMissingIssuePageModel(
        AssessmentSiteProjected profile,
        Dorvatix.CMS.AiAssistant.AiTools.Sites.Site site,
        IReadOnlyCollection<AnalyzerAssessmentListItem> assessments)
    {
        // Newest scan first; the list must not be empty, which holds because ListPagedAsync always
        // passes exactly one row.
        List<AnalyzerAssessmentListItem> orderedAssessments = assessments.OrderByDescending(result => result.ScannedAtUtc).ToList();
        AnalyzerAssessmentListItem latest = orderedAssessments[0];
        Guid issuePageId = latest.IssuePageId!.Value;
        // The content id and provider come from the newest row whose stored reference can be
        // parsed; with none, the id is 0 and the provider null.
        ContentReference? contentReference = orderedAssessments
            .Select(result => ParseContentReference(result.ContentReference))
            .FirstOrDefault(reference => reference is not null);
        // One entry per assessment type, with a null score for types absent from the rows.
        List<AssessmentTypeScoreModel> assessmentScores = Enum.GetValues<AssessmentType>()
            .Select(assessmentType => new AssessmentTypeScoreModel
            {
                AssessmentType = assessmentType,
                Score = CalculateScore(orderedAssessments, assessmentType)
            })
            .ToList();
        string? resultPageName = orderedAssessments.Select(result => result.PageName).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
        string resultUrl = orderedAssessments.Select(result => result.Url).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? string.Empty;

        return new AssessmentPageModel
        {
            IssuePageId = issuePageId,
            SiteProfileId = profile.SiteProfileId,
            SiteDefinitionId = profile.SiteDefinitionId,
            SiteName = site.Name,
            ContentId = contentReference?.ID ?? 0,
            Language = profile.Language,
            ProviderName = contentReference?.ProviderName,
            Url = resultUrl,
            Title = FirstNonEmpty(resultPageName, resultUrl, issuePageId.ToString()),
            ModifiedDate = latest.ScannedAtUtc,
            AssessmentScores = assessmentScores
        };
    }

    private static AssessmentPageCheckModel MapCheck(AssessmentScanCheck check, AssessmentType assessmentType, string resultId, int index)
    {
        // The raw RuleId is used here, untrimmed. For a result id abc, rule img-alt and index 3,
        // the Id is abc:img-alt:3, unique within one result because of the index.
        string id = $"{resultId}:{check.RuleId}:{index}";
        return new AssessmentPageCheckModel
        {
            Id = id,
            CheckId = check.CheckId,
            Title = check.Title,
            AssessmentType = assessmentType,
            State = AssessmentCheckResultState.Completed,
            Category = check.Category,
            Score = check.Score,
            MaxScore = check.MaxScore,
            Priority = check.Priority,
            Responsibility = check.Responsibility,
            Standard = check.Standard,
            StandardLevel = check.StandardLevel,
            Severity = check.Severity,
            RuleId = check.RuleId.Trim(),
            Message = check.Message,
            AdditionalData = check.AdditionalData,
            Explanations = check.AssessmentDetails?.Select(detail => new AssessmentExplanationModel
            {
                AssessmentCheckResultId = id,
                Message = detail.Message,
                AdditionalData = detail.AdditionalData,
                ContentEditorialUrl = detail.ContentEditorialUrl,
                PropertyPath = detail.PropertyPath
            }).ToList() ?? []
        };
    }

    private static List<AssessmentPageRuleResultModel> BuildRuleResults(IReadOnlyCollection<AssessmentPageCheckModel> checks)
    {
        // Only non-Pass checks are grouped. Group keys ignore case, so rule ids alt and ALT form
        // one group.
        return checks
            .Where(check => check.Severity != AssessmentSeverity.Pass)
            .GroupBy(GetRuleGroupingKey, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.OrdinalIgnoreCase)
            .Select(pair =>
            {
                string groupKey = pair.Key;
                List<AssessmentPageCheckModel> ruleChecks = pair.Value;
                // The first non-blank trimmed rule id in the group, or the group key when every
                // rule id is blank; the title falls back to that rule id.
                string ruleId = ruleChecks.Select(check => check.RuleId.Trim()).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? groupKey;
                string title = ruleChecks.Select(check => check.Title).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? ruleId;
                AssessmentResponsibility? responsibility = ruleChecks.Select(check => check.Responsibility).FirstOrDefault(value => value.HasValue);
                string? standard = ruleChecks.Select(check => check.Standard).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
                string? standardLevel = ruleChecks.Select(check => check.StandardLevel).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));

                return new AssessmentPageRuleResultModel
                {
                    AssessmentRuleId = GetAssessmentRuleId(ruleId),
                    RuleId = ruleId,
                    Severity = ruleChecks.Max(check => check.Severity),
                    Priority = ruleChecks.Max(check => check.Priority ?? 2),
                    Title = title,
                    Responsibility = responsibility,
                    Standard = standard,
                    StandardLevel = standardLevel,
                    CheckCount = ruleChecks.Count,
                    Checks = ruleChecks
                };
            })
            .OrderByDescending(rule => rule.Severity)
            .ThenByDescending(rule => rule.Priority)
            .ThenBy(rule => rule.Title, StringComparer.OrdinalIgnoreCase)
            .ThenBy(rule => rule.RuleId, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static string GetRuleGroupingKey(AssessmentPageCheckModel check)
    {
        // A check with a blank rule id is keyed by its own Id, which is unique per check, so each
        // such check forms a group of one.
        if (!string.IsNullOrWhiteSpace(check.RuleId))
        {
            return check.RuleId.Trim();
        }

        return check.Id;
    }

    private static Guid? GetAssessmentRuleId(string ruleId)
    {
        string normalizedRuleId = ruleId.Trim();
        if (string.IsNullOrWhiteSpace(normalizedRuleId))
        {
            return null;
        }

        // Rule id text that parses as a non-empty GUID is used as it is. Any other id, including
        // the empty GUID's text, is hashed with SHA-256 after a fixed prefix and lower-casing, and
        // the first 16 bytes form the Guid. The same rule id in any letter case therefore always
        // maps to the same Guid.
        if (Guid.TryParse(normalizedRuleId, out Guid parsedRuleId) && parsedRuleId != Guid.Empty)
        {
            return parsedRuleId;
        }

        byte[] hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("dorvatix:analyzer:assessment-rule:" + normalizedRuleId.ToLowerInvariant()));
        return new Guid(hash.AsSpan(0, 16));
    }

    private static string GetAssessmentStatus(AnalyzerAssessmentResult? result)
    {
        if (result is null)
        {
            return "notScanned";
        }

        // A result with a blank status is reported as completed.
        return !string.IsNullOrWhiteSpace(result.Status) ? result.Status : "completed";
    }

    private static AssessmentPageSummaryModel BuildSummary(IReadOnlyCollection<AssessmentPageCheckModel> checks)
    {
        // IssueCount counts every non-Pass check, so it equals WarningCount plus ErrorCount only
        // when those are the only non-Pass severities present.
        List<AssessmentPageCheckModel> issues = checks.Where(check => check.Severity != AssessmentSeverity.Pass).ToList();
        return new AssessmentPageSummaryModel
        {
            TotalChecks = checks.Count,
            PassedCount = checks.Count(check => check.Severity == AssessmentSeverity.Pass),
            WarningCount = checks.Count(check => check.Severity == AssessmentSeverity.Warning),
            ErrorCount = checks.Count(check => check.Severity == AssessmentSeverity.Error),
            IssueCount = issues.Count
        };
    }

    private static List<AssessmentPageCategoryModel> BuildCategories(IReadOnlyCollection<AssessmentPageCheckModel> checks) =>
        checks
            .GroupBy(check => check.Category)
            .Select(group =>
            {
                // Category score is total points over maximum points as a percentage, clamped to 0
                // to 100. Scores 3 of 5 and 2 of 5 give 5 of 10, which is 50; a zero maximum gives
                // null rather than dividing by zero.
                double totalScore = group.Sum(check => check.Score);
                double maxScore = group.Sum(check => check.MaxScore);
                return new AssessmentPageCategoryModel
                {
                    Category = group.Key,
                    CheckCount = group.Count(),
                    Score = !(maxScore > 0) ? null : (Math.Clamp(totalScore / maxScore * 100, 0, 100)).ConvertToInt(),
                    PassedCount = group.Count(check => check.Severity == AssessmentSeverity.Pass),
                    WarningCount = group.Count(check => check.Severity == AssessmentSeverity.Warning),
                    ErrorCount = group.Count(check => check.Severity == AssessmentSeverity.Error)
                };
            })
            .OrderBy(category => category.Category)
            .ToList();

    private static AssessmentPageNextActionModel? BuildNextAction(IReadOnlyCollection<AssessmentPageCheckModel> checks)
    {
        // Unlike the check list, which puts severity first, the next action picks the highest
        // priority first, then the highest severity. A missing priority counts as 0, and ties fall
        // to the smallest Id in ordinal order, so the same checks always give the same action.
        AssessmentPageCheckModel? next = checks
            .Where(check => check.Severity != AssessmentSeverity.Pass)
            .OrderByDescending(check => check.Priority ?? 0)
            .ThenByDescending(check => check.Severity)
            .ThenBy(check => check.Id, StringComparer.Ordinal)
            .FirstOrDefault();

        return next is null ? null : new AssessmentPageNextActionModel { CheckId = next.Id };
    }

    private static List<AssessmentPageScoreHistoryPointModel> ToScoreHistory(IEnumerable<AnalyzerScoreHistoryPoint> history)
    {
        // Dates are strings compared ordinally, which follows time order only for fixed-width,
        // year-first text such as the yyyy-MM-dd form GetPreviousScore compares against.
        return history
            .OrderBy(item => item.Date, StringComparer.Ordinal)
            .Select(item => new AssessmentPageScoreHistoryPointModel
            {
                Date = item.Date,
                Score = item.Score.ConvertToInt()
            })
            .ToList();
    }

    private static int? GetPreviousScore(IReadOnlyCollection<AssessmentPageScoreHistoryPointModel> history, DateTimeOffset? scannedAt)
    {
        if (history.Count == 0)
        {
            return null;
        }

        // With no scan time, the second-to-last point is used, so with three points the middle one
        // is returned, and with a single point the result is null.
        if (!scannedAt.HasValue)
        {
            return history.Count > 1 ? history.ElementAt(history.Count - 2).Score : null;
        }

        // Otherwise the last point dated strictly before the scan day is used, so a point from the
        // same day as the scan is skipped; with no earlier point the result is null.
        var currentDate = scannedAt.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        return history.Where(point => string.CompareOrdinal(point.Date, currentDate) < 0).LastOrDefault()?.Score;
    }

    private AssessmentPageModel CreateModel(
        AssessmentSiteProjected profile,
        Dorvatix.CMS.AiAssistant.AiTools.Sites.Site site,
        IssuePage page,
        IReadOnlyCollection<AnalyzerAssessmentListItem> assessmentResults)
    {
        ContentReference contentReference = page.GetContentReference();
        // Content is loaded in the page's own language. The title uses the CMS name whenever the
        // content loads, but URLs are filled only when IsCmsPageAvailable also holds, and are
        // otherwise empty.
        bool contentExists = _contentLoader.TryGet(contentReference, new LanguageSelector(page.Language), out IContent? content);
        bool contentAvailable = contentExists && IsCmsPageAvailable(contentReference, page.Language, content!);
        string title = contentExists && content is not null ? content.Name : page.PageName;
        string publicUrl = contentAvailable ? _urlHelper.GetPublicUrl(contentReference, page.Language) : string.Empty;
        string editorialUrl = contentAvailable ? _urlHelper.GetEditorialUrl(contentReference, page.Language) : string.Empty;
        // Only rows for this page are used; ModifiedDate is the newest scan time among them, or
        // null when there are none.
        List<AnalyzerAssessmentListItem> pageAssessments = assessmentResults.Where(result => result.IssuePageId == page.Id).ToList();
        List<AssessmentTypeScoreModel> assessmentScores = Enum.GetValues<AssessmentType>()
            .Select(assessmentType => new AssessmentTypeScoreModel
            {
                AssessmentType = assessmentType,
                Score = CalculateScore(pageAssessments, assessmentType)
            })
            .ToList();

        return new AssessmentPageModel
        {
            IssuePageId = page.Id,
            SiteProfileId = profile.SiteProfileId,
            SiteDefinitionId = profile.SiteDefinitionId,
            SiteName = site.Name,
            ContentId = page.ContentReferenceId,
            Language = page.Language,
            ProviderName = page.ProviderName,
            Url = publicUrl,
            EditorialUrl = editorialUrl,
            IsCmsPageAvailable = contentAvailable,
            Title = title,
            ModifiedDate = pageAssessments.Count == 0 ? null : pageAssessments.Max(assessment => assessment.ScannedAtUtc),
            AssessmentScores = assessmentScores
        };
    }

    private static int? CalculateScore(IEnumerable<AnalyzerAssessmentListItem> assessments, AssessmentType assessmentType)
    {
        // Assessment types are matched by enum name, ignoring case, and multiple matches are
        // averaged before ConvertToInt, so 80 and 90 give an average of 85.
        List<double> scores = assessments
            .Where(assessment => string.Equals(assessment.AssessmentType, assessmentType.ToString(), StringComparison.OrdinalIgnoreCase))
            .Select(assessment => assessment.Score)
            .ToList();

        return scores.Count == 0 ? null : scores.Average().ConvertToInt();
    }

    private static IEnumerable<AssessmentPageModel> Sort(IEnumerable<AssessmentPageModel> items, string? sortBy, bool sortDesc, AssessmentType assessmentType)
    {
        IOrderedEnumerable<AssessmentPageModel> ordered = sortBy?.ToLowerInvariant() switch
        {
            "title" => items.OrderBy(item => item.Title, StringComparer.OrdinalIgnoreCase),
            "sitename" => items.OrderBy(item => item.SiteName, StringComparer.OrdinalIgnoreCase),
            "language" => items.OrderBy(item => item.Language, StringComparer.OrdinalIgnoreCase),
            "score" => items.OrderBy(item => item.AssessmentScores.FirstOrDefault(score => score.AssessmentType == assessmentType)?.Score ?? -1),
            "modifieddate" => items.OrderBy(item => item.ModifiedDate),
            _ => items.OrderBy(item => item.SiteName, StringComparer.OrdinalIgnoreCase).ThenBy(item => item.Title, StringComparer.OrdinalIgnoreCase)
        };

        return sortDesc ? ordered.Reverse() : ordered;
    }

    private static ListAssessmentPagesResponse CreateResponse(IEnumerable<AssessmentPageModel> items, int totalCount, ListAssessmentPagesRequest request)
    {
        // Used for the early empty answers; it applies the same page and size defaults as
        // ListPagedAsync, so the reported paging agrees with a normal call.
        return new ListAssessmentPagesResponse
        {
            Data = items,
            Pagination = new PaginationData
            {
                Page = Math.Max(1, request.Page),
                ItemsPerPage = request.ItemsPerPage > 0 ? request.ItemsPerPage : 10,
                TotalCount = totalCount
            }
        };
    }
}
