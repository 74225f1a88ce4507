/*
 * Carries the parameters for a stored content issue lookup: target, language, resolution filter,
 * an optional list of issue types, whether to include suggested text, and paging that starts at
 * offset 0 with 50 items.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class PageContentIssueQuery
{
    public string TargetValue { get; init; }
    public string TargetType { get; init; } = string.Empty;
    public string Language { get; init; }
    public string ResolutionFilter { get; init; } = "unresolved";
    public List<Data.Types.ContentIssueType>? IssueTypes { get; init; }
    public bool IncludeSuggestedText { get; init; }
    public int Limit { get; init; } = 50;
    public int Offset { get; init; }
}
