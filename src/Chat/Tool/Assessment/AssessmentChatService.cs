/*
 * Answers the four assessment chat tools from the saved assessment results of the chat's site:
 * one page's check results (get_page_assessment), the site's scores and issue counts
 * (get_site_assessment_summary), the pages one rule affects (get_assessment_affected_pages) and the
 * assessed pages (list_assessment_pages). A request is answered only within the site's assessment
 * profiles for the language; without one it gets no_authorized_assessment_profile. Nothing is
 * scanned or changed.
 */
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.Chat.Tool.ContentIssue;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;
using EPiServer.Logging;
using static Dorvatix.CMS.AiAssistant.Chat.Tool.Assessment.AssessmentChatConstants;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Assessment;

internal sealed class AssessmentChatService(
    ChatContentAccess contentAccess,
    ISiteProfileRepository siteProfileRepository,
    IIssuePageRepository issuePageRepository,
    IIssuePageAssessmentRepository issuePageAssessmentRepository,
    IAssessmentCheckResultRepository checkResultRepository)
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(AssessmentChatService));

    public Task<string> GetPageAssessmentAsync(ChatToolExecutionContext context, JsonElement arguments, CancellationToken cancellationToken)
        => RunAsync(async () =>
        {
            if (arguments.ValueKind != JsonValueKind.Object
                || !ContentIssueChatArguments.TryReadString(arguments, ParameterNames.Target, out var target)
                || !ContentIssueChatArguments.TryReadString(arguments, ParameterNames.ContentId, out var contentId)
                || !ContentIssueChatArguments.TryReadString(arguments, ParameterNames.Language, out var language)
                || !TryReadType(arguments, required: true, out var assessmentType)
                || !ContentIssueChatArguments.TryReadBool(arguments, ParameterNames.IncludePassed, out var includePassed)
                || !ContentIssueChatArguments.TryReadBool(arguments, ParameterNames.IncludeHistory, out var includeHistory))
                return Error(ErrorCodes.InvalidArguments);

            if (target == Targets.Current)
            {
                if (context.PageContext is not { ContentId.Length: > 0 } pageContext)
                    return Error(ErrorCodes.PageContextRequired);
                contentId = pageContext.ContentId;
                language = pageContext.Language;
            }
            else if (target != Targets.ContentId || string.IsNullOrWhiteSpace(contentId))
            {
                return Error(ErrorCodes.InvalidTarget);
            }

            if (string.IsNullOrWhiteSpace(language) || !ContentReference.TryParse(contentId, out var contentLink))
                return Error(ErrorCodes.InvalidArguments);
            var readable = await contentAccess.FindReadableAsync(context, contentLink, language, cancellationToken);
            if (readable is null)
                return Error(ErrorCodes.PageNotFound);

            var profileIds = await GetProfileIdsAsync(context, language);
            if (profileIds.Count == 0)
                return Error(ErrorCodes.NoAuthorizedAssessmentProfile);

            var issuePages = await issuePageRepository.GetBySiteProfileAsync(profileIds, readable.Content.ContentLink.ToReferenceWithoutVersion(), language, cancellationToken);
            var issuePageIds = issuePages.Select(issuePage => issuePage.Id).ToList();
            var results = issuePageIds.Count == 0 ? [] : await checkResultRepository.GetByIssuePageIdsAsync(issuePageIds, cancellationToken);
            var assessments = issuePageIds.Count == 0 ? [] : await issuePageAssessmentRepository.GetByIssuePageIdsAsync(issuePageIds, cancellationToken);
            var scanned = assessments.Select(assessment => assessment.GetAssessmentScanned(assessmentType!.Value)).Where(value => value.HasValue).Max();
            var checks = results.Where(result => result.AssessmentType == (int)assessmentType!.Value).ToList();
            return Serialize(new
            {
                status = scanned is null && checks.Count == 0 ? Statuses.NotScanned : ChatToolStatuses.Success,
                page = new { contentId = readable.Content.ContentLink.ID, name = readable.Content.Name, language },
                assessmentType = ToName(assessmentType!.Value),
                scanned,
                score = checks.Sum(check => check.Score),
                maxScore = checks.Sum(check => check.MaxScore),
                checks = checks
                    .Where(check => includePassed || check.Score < check.MaxScore)
                    .Select(check => new { check.RuleId, check.IssueCheckerId, check.Category, check.Severity, check.Score, check.MaxScore, check.Message }),
                history = includeHistory ? assessments.Select(assessment => assessment.ScoreHistory) : null
            });
        });

    public Task<string> GetSiteAssessmentSummaryAsync(ChatToolExecutionContext context, JsonElement arguments, CancellationToken cancellationToken)
        => RunAsync(async () =>
        {
            if (arguments.ValueKind != JsonValueKind.Object
                || !TryReadType(arguments, required: false, out var assessmentType)
                || !TryReadLanguage(context, arguments, out var language)
                || !ContentIssueChatArguments.TryReadString(arguments, ParameterNames.GroupBy, out var groupBy)
                || !ContentIssueChatArguments.TryReadInt(arguments, ParameterNames.Limit, 10, 1, 50, out var limit))
                return Error(ErrorCodes.InvalidArguments);
            if ((await GetProfileIdsAsync(context, language)).Count == 0)
                return Error(ErrorCodes.NoAuthorizedAssessmentProfile);

            var types = assessmentType is { } single ? [single] : SupportedTypes;
            var scores = await checkResultRepository.GetSiteScoresAsync(context.SiteDefinitionId, language, types, cancellationToken);
            var issueCounts = new List<object>();
            foreach (var type in types)
            {
                var counts = await checkResultRepository.GetIssueCountsAsync(context.SiteDefinitionId, language, type, cancellationToken);
                issueCounts.AddRange(counts.OrderByDescending(count => count.IssueCount).Take(limit)
                    .Select(count => new { assessmentType = ToName(type), ruleId = count.IssueCheckerId, count.IsPageIssue, count.IssueCount }));
            }

            return Serialize(new
            {
                status = ChatToolStatuses.Success,
                siteDefinitionId = context.SiteDefinitionId,
                language,
                groupBy = groupBy ?? GroupBy.Rule,
                scores = scores.Select(score => new { assessmentType = ToName((AssessmentType)score.AssessmentType), score.Score }),
                issues = issueCounts
            });
        });

    public Task<string> GetAssessmentAffectedPagesAsync(ChatToolExecutionContext context, JsonElement arguments, CancellationToken cancellationToken)
        => RunAsync(async () =>
        {
            if (arguments.ValueKind != JsonValueKind.Object
                || !TryReadType(arguments, required: true, out _)
                || !ContentIssueChatArguments.TryReadString(arguments, ParameterNames.RuleId, out var ruleText)
                || !Guid.TryParse(ruleText, out var ruleId)
                || !ContentIssueChatArguments.TryReadString(arguments, ParameterNames.Scope, out var scope)
                || !TryReadLanguage(context, arguments, out var language)
                || !ContentIssueChatArguments.TryReadInt(arguments, ParameterNames.Page, 1, 1, int.MaxValue, out var page)
                || !ContentIssueChatArguments.TryReadInt(arguments, ParameterNames.PageSize, 20, 1, 50, out var pageSize))
                return Error(ErrorCodes.InvalidArguments);
            if (scope == Scopes.Site)
                return Error(ErrorCodes.AffectedPagesNotSupportedForSiteScope);
            if ((await GetProfileIdsAsync(context, language)).Count == 0)
                return Error(ErrorCodes.NoAuthorizedAssessmentProfile);

            var (items, pagination) = await checkResultRepository.PaginateIssueCheckerAffectedPagesAsync(context.SiteDefinitionId, language, ruleId, null, [], "pageScore", false, page, pageSize, cancellationToken);
            return Serialize(new { status = ChatToolStatuses.Success, language, ruleId, pages = items, pagination });
        });

    public Task<string> ListAssessmentPagesAsync(ChatToolExecutionContext context, JsonElement arguments, CancellationToken cancellationToken)
        => RunAsync(async () =>
        {
            if (arguments.ValueKind != JsonValueKind.Object
                || !TryReadType(arguments, required: true, out var assessmentType)
                || !TryReadLanguage(context, arguments, out var language)
                || !ContentIssueChatArguments.TryReadString(arguments, ParameterNames.SearchText, out var searchText)
                || (searchText?.Length ?? 0) > MaximumSearchTextLength
                || !ContentIssueChatArguments.TryReadString(arguments, ParameterNames.SortBy, out var sortBy)
                || sortBy is not (null or SortBy.CheckCount or SortBy.SiteName or SortBy.Title or SortBy.Score or SortBy.ModifiedDate)
                || !ContentIssueChatArguments.TryReadBool(arguments, ParameterNames.SortDesc, out var sortDesc)
                || !ContentIssueChatArguments.TryReadInt(arguments, ParameterNames.Page, 1, 1, int.MaxValue, out var page)
                || !ContentIssueChatArguments.TryReadInt(arguments, ParameterNames.PageSize, 20, 1, 50, out var pageSize))
                return Error(ErrorCodes.InvalidArguments);
            if ((await GetProfileIdsAsync(context, language)).Count == 0)
                return Error(ErrorCodes.NoAuthorizedAssessmentProfile);

            var (items, pagination) = await checkResultRepository.PaginateAffectedPagesAsync(context.SiteDefinitionId, language, assessmentType, [], sortBy ?? SortBy.Score, sortDesc, page, pageSize, cancellationToken);
            return Serialize(new { status = ChatToolStatuses.Success, language, assessmentType = ToName(assessmentType!.Value), searchText, pages = items, pagination });
        });

    private static readonly AssessmentType[] SupportedTypes = [AssessmentType.Seo, AssessmentType.Accessibility, AssessmentType.Performance, AssessmentType.Security];

    private async Task<List<Guid>> GetProfileIdsAsync(ChatToolExecutionContext context, string language)
        => (await siteProfileRepository.GetManyBySiteDefinitionIdAsync(context.SiteDefinitionId))
            .Where(profile => profile.Category == (int)SiteProfileCategory.Assessment && string.Equals(profile.Language, language, StringComparison.OrdinalIgnoreCase))
            .Select(profile => profile.Id)
            .ToList();

    private static bool TryReadLanguage(ChatToolExecutionContext context, JsonElement arguments, out string language)
        => ChatLanguage.TryReadArgument(arguments, ParameterNames.Language, context.PageContext?.Language ?? string.Empty, out language) && language.Length > 0;

    private static bool TryReadType(JsonElement arguments, bool required, out AssessmentType? assessmentType)
    {
        assessmentType = null;
        if (!ContentIssueChatArguments.TryReadString(arguments, ParameterNames.AssessmentType, out var value))
            return false;
        assessmentType = value switch
        {
            AssessmentTypes.Seo => AssessmentType.Seo,
            AssessmentTypes.Accessibility => AssessmentType.Accessibility,
            AssessmentTypes.Performance => AssessmentType.Performance,
            AssessmentTypes.Security => AssessmentType.Security,
            _ => null
        };
        return assessmentType is not null || (!required && value is null);
    }

    private static string ToName(AssessmentType type) => type switch
    {
        AssessmentType.Seo => AssessmentTypes.Seo,
        AssessmentType.Accessibility => AssessmentTypes.Accessibility,
        AssessmentType.Performance => AssessmentTypes.Performance,
        AssessmentType.Security => AssessmentTypes.Security,
        _ => Statuses.Unknown
    };

    private static async Task<string> RunAsync(Func<Task<string>> query)
    {
        try
        {
            return await query();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Error("Assessment chat tool failed.", exception);
            return Error(ErrorCodes.AssessmentQueryFailed);
        }
    }

    private static string Serialize(object value) => JsonSerializer.Serialize(value, ChatToolJson.Options);

    private static string Error(string error) => JsonSerializer.Serialize(new { status = ChatToolStatuses.Error, error }, ChatToolJson.Options);
}
