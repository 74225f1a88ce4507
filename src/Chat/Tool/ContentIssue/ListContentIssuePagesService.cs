/*
 * Answers list_content_issue_pages: the pages of the chat's site that have saved ContentIssue
 * records of the selected types and resolution in one language, ordered by matching issue count
 * (IIssuePageRepository.ListPagesWithContentIssuesAsync), one page of results at a time.
 */
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using EPiServer.Logging;
using static Dorvatix.CMS.AiAssistant.Chat.ListContentIssuePagesConstants;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.ContentIssue;

/// <summary>
/// Lists pages with matching issues, paged by page number and page size, with the same profile
/// coverage status as the summary.
/// </summary>
internal sealed class ListContentIssuePagesService(IIssuePageRepository issuePageRepository, ISiteProfileRepository siteProfileRepository)
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(ListContentIssuePagesService));

    /// <summary>
    /// Returns a JSON string in every non-cancelled case; failures become error payloads.
    /// </summary>
    public async Task<string> ExecuteAsync(ChatToolExecutionContext context, JsonElement arguments, CancellationToken cancellationToken)
    {
        // A wrong kind on any argument gives InvalidArguments. page defaults to 1 with no upper
        // bound. pageSize defaults to DefaultPageSize and must lie between 1 and MaximumPageSize.
        // The resolution filter also yields the isResolved flag passed to the repository.
        if (arguments.ValueKind != JsonValueKind.Object
            || !ChatLanguage.TryReadArgument(arguments, Arguments.Language, context.PageContext?.Language ?? string.Empty, out var language)
            || !ContentIssueChatArguments.TryReadIssueTypes(arguments, Arguments.IssueTypes, out var issueTypes)
            || !ContentIssueChatArguments.TryReadResolution(arguments, Arguments.ResolutionFilter, out var resolutionFilter, out var isResolved)
            || !ContentIssueChatArguments.TryReadInt(arguments, Arguments.Page, 1, 1, int.MaxValue, out var page)
            || !ContentIssueChatArguments.TryReadInt(arguments, Arguments.PageSize, DefaultPageSize, 1, MaximumPageSize, out var pageSize))
            return ContentIssueChatArguments.Error(Errors.InvalidArguments);
        if (string.IsNullOrEmpty(language))
            return ContentIssueChatArguments.Error(Errors.LanguageRequired);

        try
        {
            var profiles = await siteProfileRepository.GetManyAsync(context.SiteDefinitionId, [language], ContentIssueChatArguments.Categories, cancellationToken);
            // The page number becomes a row offset: page 3 with pageSize 20 skips 40 rows.
            var rows = await issuePageRepository.ListPagesWithContentIssuesAsync(context.SiteDefinitionId, language, issueTypes, isResolved, (page - 1) * pageSize, pageSize, cancellationToken);
            // The total is read from the first returned row. A page past the end returns no rows,
            // so it reports totalCount 0 and hasMore false.
            var totalCount = rows.FirstOrDefault()?.TotalCount ?? 0;
            var complete = ContentIssueProfileCoverage.IsComplete(profiles, ContentIssueChatArguments.Categories);
            // hasMore compares the rows covered so far with the total. For example, page 2, size
            // 20, total 45: 40 < 45 gives true. Page 3 gives 60 < 45, so false.
            return JsonSerializer.Serialize(new
            {
                status = complete ? ChatToolStatuses.Ok : ChatToolStatuses.Partial,
                siteDefinitionId = context.SiteDefinitionId,
                language,
                issueTypes = issueTypes.Select(PageContentIssueReportMapper.GetIssueTypeName),
                resolutionFilter,
                coverage = new { complete, profiles = profiles.Select(ContentIssueChatArguments.Profile) },
                pagination = new { page, pageSize, totalCount, hasMore = page * pageSize < totalCount },
                pages = rows.Select(row => new
                {
                    contentId = row.ContentReferenceId,
                    row.ProviderName,
                    name = row.PageName,
                    row.Language,
                    row.TotalIssueCount,
                    issueCounts = new Dictionary<string, int>
                    {
                        [PageContentIssueReportConstants.IssueTypes.AltText] = row.AltTextIssueCount,
                        [PageContentIssueReportConstants.IssueTypes.MetaTitle] = row.MetaTitleIssueCount,
                        [PageContentIssueReportConstants.IssueTypes.MetaDescription] = row.MetaDescriptionIssueCount,
                        [PageContentIssueReportConstants.IssueTypes.Faq] = row.FaqIssueCount
                    }
                })
            }, ChatToolJson.Options);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Logged with the tool name so the failure can be traced; the caller only sees the
            // LookupFailed code.
            Logger.Error("list_content_issue_pages failed.", exception);
            return ContentIssueChatArguments.Error(Errors.LookupFailed);
        }
    }
}
