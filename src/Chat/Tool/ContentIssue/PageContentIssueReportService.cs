/*
 * Answers get_page_content_issues: the saved ContentIssue records directly linked to one page and
 * language of the chat's site. The page is the attached one (target.type current, its language)
 * or a content id with an explicit language, and the editor must be able to read it. Its issue
 * pages in the site's issue profiles are looked up, their issues read, grouped per issue and mapped
 * by PageContentIssueReportMapper, summarised, and returned one offset/limit slice at a time.
 */
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using EPiServer.Core;
using EPiServer.Logging;
using static Dorvatix.CMS.AiAssistant.Chat.PageContentIssueReportConstants;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.ContentIssue;

/// <summary>
/// The call path is: TryReadQuery validates the arguments, the page is checked as readable, the
/// profiles give the issue pages, the issue pages give the issue rows, and the rows are mapped into
/// details before the slice is taken.
/// </summary>
internal sealed class PageContentIssueReportService(
    ChatContentAccess contentAccess,
    ISiteProfileRepository siteProfileRepository,
    IIssuePageRepository issuePageRepository,
    IContentIssueRepository contentIssueRepository)
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(PageContentIssueReportService));
    private static readonly JsonSerializerOptions ResultOptions = new(JsonSerializerDefaults.Web) { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public async Task<string> ExecuteAsync(ChatToolExecutionContext context, JsonElement arguments, CancellationToken cancellationToken)
    {
        // Validation runs outside the try, so bad arguments return an error code and are never
        // logged as failures.
        var error = TryReadQuery(context, arguments, out var query);
        if (error is not null)
            return ContentIssueChatArguments.Error(error);

        try
        {
            // A target that does not parse as a content reference is answered as a missing page,
            // not as invalid arguments.
            if (!ContentReference.TryParse(query.TargetValue, out var contentLink))
                return ContentIssueChatArguments.Error(Errors.PageNotFound);
            // A page that is absent and a page the editor cannot read both return the same
            // PageNotFound code.
            var readable = await contentAccess.FindReadableAsync(context, contentLink, query.Language, cancellationToken);
            if (readable is null)
                return ContentIssueChatArguments.Error(Errors.PageNotFound);

            var profiles = await siteProfileRepository.GetManyAsync(context.SiteDefinitionId, [query.Language], ContentIssueChatArguments.Categories, cancellationToken);
            // With no profiles the issue page query is skipped. The page is looked up without its
            // version, so any version of the page matches the same issue pages.
            var issuePages = profiles.Count == 0
                ? []
                : await issuePageRepository.GetBySiteProfileAsync(profiles.Select(profile => profile.Id), readable.Content.ContentLink.ToReferenceWithoutVersion(), query.Language, cancellationToken);
            // IssueTypes is always set once TryReadQuery returns null. The filter string is mapped
            // again to the nullable resolved flag the repository expects.
            var rows = issuePages.Count == 0
                ? []
                : await contentIssueRepository.GetManyByIssuePagesAsync(issuePages.Select(issuePage => issuePage.Id), query.IssueTypes!.ToArray(), null, cancellationToken, ToIsResolved(query.ResolutionFilter));

            var issuePagesById = issuePages.ToDictionary(issuePage => issuePage.Id);
            var profilesById = profiles.ToDictionary(profile => profile.Id);
            // Rows are grouped by issue id, so several rows of one issue map to a single detail.
            // Sorting by type name, then id, keeps the order stable, so offset slices do not
            // overlap or skip across calls.
            var details = rows
                .GroupBy(row => row.Id)
                .Select(group => PageContentIssueReportMapper.Map(group.ToList(), issuePagesById, profilesById, query.IncludeSuggestedText))
                .OrderBy(detail => detail.Type, StringComparer.Ordinal)
                .ThenBy(detail => detail.IssueId)
                .ToList();
            // Coverage is computed the same way as in the summary and list tools.
            var complete = ContentIssueProfileCoverage.IsComplete(profiles, ContentIssueChatArguments.Categories);
            var warnings = new List<string>();
            if (!ContentIssueProfileCoverage.HasScan(profiles))
                warnings.Add("no_scanned_profiles");

            // The summary covers every detail, while Issues holds only the slice. DetailsComplete
            // needs full coverage and a slice that reaches the end. For example, offset 40 and
            // limit 50 over 70 details: 90 >= 70, so it is complete and HasMore is false.
            var result = new PageContentIssueReportResult
            {
                Status = complete ? ChatToolStatuses.Ok : ChatToolStatuses.Partial,
                Page = new PageContentIssuePage { ContentId = readable.Content.ContentLink.ID, Name = readable.Content.Name, Language = query.Language },
                Source = new PageContentIssueSource
                {
                    ReadAt = DateTimeOffset.UtcNow,
                    Profiles = profiles.Select(profile => new PageContentIssueProfile
                    {
                        Id = profile.Id,
                        Category = PageContentIssueReportMapper.GetProfileCategoryName(profile.Category),
                        LastScanned = profile.LastScanned
                    }).ToList()
                },
                Coverage = new PageContentIssueCoverage
                {
                    ResolutionFilter = query.ResolutionFilter,
                    TotalsComplete = complete,
                    DetailsComplete = complete && query.Offset + query.Limit >= details.Count
                },
                Summary = PageContentIssueReportMapper.BuildSummary(details),
                Issues = details.Skip(query.Offset).Take(query.Limit).ToList(),
                Pagination = new PageContentIssuePagination { Offset = query.Offset, Limit = query.Limit, HasMore = query.Offset + query.Limit < details.Count },
                Warnings = warnings
            };
            // Serialised with ResultOptions rather than the shared chat tool options.
            return JsonSerializer.Serialize(result, ResultOptions);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Error("get_page_content_issues failed.", exception);
            return ContentIssueChatArguments.Error(Errors.ContentIssueLookupFailed);
        }
    }

    /// <summary>
    /// Any filter other than resolved or all maps to false; TryReadQuery has already limited the
    /// filter to the three known values.
    /// </summary>
    private static bool? ToIsResolved(string filter) => filter switch
    {
        ResolutionFilters.Resolved => true,
        ResolutionFilters.All => null,
        _ => false
    };

    /// <summary>
    /// Returns an error code, or null with the query set.
    /// </summary>
    internal static string? TryReadQuery(ChatToolExecutionContext context, JsonElement arguments, out PageContentIssueQuery query)
    {
        // Assigned first so every early error return still leaves a non-null query.
        query = new PageContentIssueQuery();
        // target must be a JSON object carrying type and value. offset defaults to 0 and may be
        // any non-negative int. limit defaults to 50 and accepts 1 to 50.
        if (arguments.ValueKind != JsonValueKind.Object
            || !arguments.TryGetProperty(Arguments.Target, out var target) || target.ValueKind != JsonValueKind.Object
            || !ContentIssueChatArguments.TryReadString(target, Arguments.Type, out var targetType)
            || !ContentIssueChatArguments.TryReadString(target, Arguments.Value, out var targetValue)
            || !ContentIssueChatArguments.TryReadIssueTypes(arguments, Arguments.IssueTypes, out var issueTypes)
            || !ContentIssueChatArguments.TryReadResolution(arguments, Arguments.ResolutionFilter, out var resolutionFilter, out _)
            || !ContentIssueChatArguments.TryReadBool(arguments, Arguments.IncludeSuggestedText, out var includeSuggestedText)
            || !ContentIssueChatArguments.TryReadInt(arguments, Arguments.Offset, 0, 0, int.MaxValue, out var offset)
            || !ContentIssueChatArguments.TryReadInt(arguments, Arguments.Limit, 50, 1, 50, out var limit)
            || !ContentIssueChatArguments.TryReadString(arguments, Arguments.Language, out var language))
            return Errors.InvalidArguments;

        // A missing target type is null and falls to default, which gives InvalidArguments.
        switch (targetType)
        {
            case TargetTypes.Current:
                // For the attached page, the page context supplies both the id and the language,
                // overriding any value or language in the arguments.
                if (context.PageContext is not { ContentId.Length: > 0 } pageContext)
                    return Errors.PageContextRequired;
                targetValue = pageContext.ContentId;
                language = pageContext.Language;
                break;
            case TargetTypes.ContentId:
                // An explicit content id must be non-blank and at most 128 characters; its
                // language comes only from the language argument.
                if (string.IsNullOrWhiteSpace(targetValue) || targetValue.Length > 128)
                    return Errors.InvalidArguments;
                break;
            default:
                return Errors.InvalidArguments;
        }

        // This catches both a contentId call without a language and an attached page whose context
        // has no language.
        if (string.IsNullOrWhiteSpace(language))
            return Errors.LanguageRequired;
        // The length limit applies to the trimmed language, the same value stored in the query.
        if (language.Trim().Length > ChatLanguage.MaximumLength)
            return Errors.InvalidArguments;

        // The target value and language are trimmed here, so ContentReference.TryParse and the
        // repositories receive them without surrounding spaces.
        query = new PageContentIssueQuery
        {
            TargetType = targetType,
            TargetValue = targetValue.Trim(),
            Language = language.Trim(),
            ResolutionFilter = resolutionFilter,
            IssueTypes = issueTypes.ToList(),
            IncludeSuggestedText = includeSuggestedText,
            Offset = offset,
            Limit = limit
        };
        return null;
    }
}
