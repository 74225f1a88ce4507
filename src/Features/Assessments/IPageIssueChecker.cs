/*
 * Metadata and a check contract for single page-issue checks.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public interface IPageIssueChecker
{
    string Subject { get; }
    string CheckType { get; }
    /// <summary>
    /// Lets checkers be sorted. The constant classes use values such as 0, 10 and 20.
    /// </summary>
    int ExecutionOrder { get; }
    ImpactWeight ImpactWeight { get; }
}

/// <summary>
/// The in modifier lets a checker written for a more general context be used where a more specific
/// context type is expected.
/// </summary>
public interface IPageIssueChecker<in TPageAssessmentContext> : IPageIssueChecker
    where TPageAssessmentContext : IPageAssessmentContext
{
    /// <summary>
    /// Each call gets the total maximum score and a normalized percentage along with the context,
    /// and returns one result.
    /// </summary>
    Task<AssessmentResult> CheckAsync(
        TPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage);
}
