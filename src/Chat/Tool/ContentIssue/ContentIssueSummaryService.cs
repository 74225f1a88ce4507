/*
 * Answers get_content_issue_summary: the saved ContentIssue records of the chat's site in one
 * language, counted by type, work bucket and resolution (IContentIssueRepository's summary
 * query), with the coverage of the site's issue profiles in that language.
 */
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Logging;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.ContentIssue;

/// <summary>
/// Reads the aggregated summary rows and the profiles for one language, then folds the rows into
/// totals and per-key counts.
/// </summary>
internal sealed class ContentIssueSummaryService(IContentIssueRepository contentIssueRepository, ISiteProfileRepository siteProfileRepository)
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(ContentIssueSummaryService));

    /// <summary>
    /// Always returns a JSON string. Argument and lookup failures become error payloads; only
    /// cancellation escapes as an exception.
    /// </summary>
    public async Task<string> ExecuteAsync(ChatToolExecutionContext context, JsonElement arguments, CancellationToken cancellationToken)
    {
        // The attached page's language is the fallback, or the empty string when there is no page
        // context. This lets the next check catch a call with no language from either source.
        if (arguments.ValueKind != JsonValueKind.Object
            || !ChatLanguage.TryReadArgument(arguments, ContentIssueSummaryConstants.LanguageArgument, context.PageContext?.Language ?? string.Empty, out var language))
            return ContentIssueChatArguments.Error(ContentIssueSummaryConstants.Errors.InvalidArguments);
        if (string.IsNullOrEmpty(language))
            return ContentIssueChatArguments.Error(ContentIssueSummaryConstants.Errors.LanguageRequired);

        try
        {
            // Profiles are read for the single language and the three issue categories, to judge
            // coverage.
            var profiles = await siteProfileRepository.GetManyAsync(context.SiteDefinitionId, [language], ContentIssueChatArguments.Categories, cancellationToken);
            var rows = await contentIssueRepository.GetContentIssueSummaryAsync(context.SiteDefinitionId, language, cancellationToken);
            // Incomplete coverage does not suppress the counts; it only turns the status to
            // partial.
            var complete = ContentIssueProfileCoverage.IsComplete(profiles, ContentIssueChatArguments.Categories);
            var warnings = new List<string>();
            // A warning code sits beside the status, so callers can tell an unscanned site from
            // one with no issues.
            if (!ContentIssueProfileCoverage.HasScan(profiles))
                warnings.Add("no_scanned_profiles");

            return JsonSerializer.Serialize(new
            {
                status = complete ? ChatToolStatuses.Ok : ChatToolStatuses.Partial,
                siteDefinitionId = context.SiteDefinitionId,
                language,
                coverage = new { complete, profiles = profiles.Select(ContentIssueChatArguments.Profile) },
                summary = new
                {
                    totalRecords = rows.Sum(row => row.RecordCount),
                    byType = Count(rows, row => PageContentIssueReportMapper.GetIssueTypeName((ContentIssueType)row.ContentIssueType)),
                    byWorkBucket = Count(rows, row => row.WorkBucket),
                    byResolution = Count(rows, row => row.ResolutionState),
                    groups = rows.Select(row => new
                    {
                        type = PageContentIssueReportMapper.GetIssueTypeName((ContentIssueType)row.ContentIssueType),
                        row.WorkBucket,
                        resolution = row.ResolutionState,
                        count = row.RecordCount
                    })
                },
                warnings
            }, ChatToolJson.Options);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The catch filter excludes OperationCanceledException, so a cancelled request
            // propagates instead of being logged as a failure.
            Logger.Error("get_content_issue_summary failed.", exception);
            return ContentIssueChatArguments.Error(ContentIssueSummaryConstants.Errors.ContentIssueSummaryFailed);
        }
    }

    /// <summary>
    /// Groups the rows by the selected key, ordinally, and sums RecordCount per key rather than
    /// counting rows. For example, rows of the same type with counts 3 and 2 in different work
    /// buckets give that type's name the value 5 in byType.
    /// </summary>
    private static Dictionary<string, int> Count(IEnumerable<Data.Entities.ContentIssueSummaryProjected> rows, Func<Data.Entities.ContentIssueSummaryProjected, string> key)
        => rows.GroupBy(key, StringComparer.Ordinal).ToDictionary(group => group.Key, group => group.Sum(row => row.RecordCount), StringComparer.Ordinal);
}
