/*
 * Holds the result returned for one page's stored content issue report: a status, the page
 * identity, where the data came from, how complete the coverage is, summary counts, one page of
 * issue details, pagination and warnings. Every property is init-only, so a report is filled in
 * once when it is built. Summary, Pagination and the lists start as empty instances, while Page,
 * Source and Coverage stay null until set. Each detail stores its issue type as an enum and
 * exposes only a mapped name for output.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class PageContentIssueReportResult
{
    /// <summary>
    /// A report that is not built with another value reports "ok".
    /// </summary>
    public string Status { get; init; } = "ok";
    public PageContentIssuePage? Page { get; init; }
    public PageContentIssueSource? Source { get; init; }
    public PageContentIssueCoverage? Coverage { get; init; }
    public PageContentIssueSummary Summary { get; init; } = new();
    public List<PageContentIssueDetail> Issues { get; init; } = [];
    public PageContentIssuePagination Pagination { get; init; } = new();
    public List<string> Warnings { get; init; } = [];
}

internal sealed class PageContentIssuePage
{
    public int ContentId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Language { get; init; } = string.Empty;
}

internal sealed class PageContentIssueSource
{
    /// <summary>
    /// Kind, the coverage strings and the resolution filter all default to fixed lowercase
    /// snake_case labels, so a report built without setting them still reports stored, unresolved,
    /// current-site, direct-link issues.
    /// </summary>
    public string Kind { get; init; } = "stored_content_issues";
    public DateTimeOffset ReadAt { get; init; }
    public List<PageContentIssueProfile> Profiles { get; init; } = [];
    public bool CmsCurrentValuesVerified { get; init; }
}

internal sealed class PageContentIssueProfile
{
    public Guid Id { get; init; }
    public string Category { get; init; } = string.Empty;
    public DateTimeOffset? LastScanned { get; init; }
}

internal sealed class PageContentIssueCoverage
{
    public string AccessScope { get; init; } = "current_site_records";
    public string ResolutionFilter { get; init; } = "unresolved";
    public string Scope { get; init; } = "direct_page_links";
    /// <summary>
    /// Both completeness flags default to false, so a report claims complete totals or details only
    /// when its builder sets them.
    /// </summary>
    public bool TotalsComplete { get; init; }
    public bool DetailsComplete { get; init; }
}

internal sealed class PageContentIssueSummary
{
    public int MatchedUniqueIssues { get; init; }
    /// <summary>
    /// Counts are keyed by string labels rather than by the enum.
    /// </summary>
    public Dictionary<string, int> ByType { get; init; } = [];
    public Dictionary<string, int> ByWorkBucket { get; init; } = [];
    public int WithWorkflowError { get; init; }
}

internal sealed class PageContentIssueDetail
{
    public Guid IssueId { get; init; }
    /// <summary>
    /// The enum is left out of serialized output, so only its mapped name below appears.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public Data.Types.ContentIssueType TypeValue { get; init; }
    /// <summary>
    /// Computed on every read from TypeValue through PageContentIssueReportMapper, so it always
    /// agrees with the stored enum.
    /// </summary>
    public string Type => PageContentIssueReportMapper.GetIssueTypeName(TypeValue);
    public bool HasSuggestedText { get; init; }
    public bool HasWorkflowError { get; init; }
    public PageContentIssueLocation Location { get; init; } = new();
    public string ResolutionState { get; init; } = string.Empty;
    public string ReviewStatus { get; init; } = string.Empty;
    public string WorkBucket { get; init; } = string.Empty;
    public string? SuggestedText { get; init; }
    /// <summary>
    /// Each truncation flag pairs with the text just above it and marks that the text is shortened.
    /// </summary>
    public bool SuggestedTextTruncated { get; init; }
    public string? WorkflowMessage { get; init; }
    public bool WorkflowMessageTruncated { get; init; }
    public List<Guid> SourceProfileIds { get; init; } = [];
}

internal sealed class PageContentIssueLocation
{
    public int OwnerContentId { get; init; }
    public int TargetContentId { get; init; }
    public string? Property { get; init; }
}

internal sealed class PageContentIssuePagination
{
    public int Offset { get; init; }
    public int Limit { get; init; }
    /// <summary>
    /// Lets the caller request the next page with Offset plus Limit.
    /// </summary>
    public bool HasMore { get; init; }
}
