/*
 * Contract for scoring a page from an assessment context, sequentially or in parallel.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public interface IPageAssessor<TPageAssessmentContext>
    where TPageAssessmentContext : IPageAssessmentContext
{
    /// <summary>
    /// Returns a single overall score plus result lists keyed by string. The parallel variant
    /// returns the same shape.
    /// </summary>
    Task<(
        double OverallScore,
        Dictionary<string, List<AssessmentResult>> Details
    )> AssessAsync(TPageAssessmentContext context, CancellationToken cancellationToken);

    Task<(
        double OverallScore,
        Dictionary<string, List<AssessmentResult>> Details
    )> AssessInParallelAsync(TPageAssessmentContext context, CancellationToken cancellationToken);
}
