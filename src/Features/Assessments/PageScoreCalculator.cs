/*
 * Turns one rule's outcome into its share of a page score. Severity picks the full, 80% or zero
 * part of the rule's impact weight, and both that score and the rule's maximum are scaled by
 * totalMaxScore and normalizedPercentage.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

/// <summary>
/// Applies per-issue scoring
/// (AssessmentSeverity + ImpactWeight → normalized score and maximum score).
/// </summary>
internal static class PageScoreCalculator
{
    public static (double normalizedScore, double score) CalculateNormalizedScores(AssessmentSeverity assessmentSeverity, ImpactWeight impactSeverity, int totalMaxScore, double normalizedPercentage)
    {
        var impactValue = (int)impactSeverity;
        // A zero weight or zero total returns (0, 0), which also avoids dividing by zero.
        if (impactValue == 0 || totalMaxScore == 0)
        {
            return (0, 0);
        }

        var score = MapScore(assessmentSeverity, impactValue);
        // Example: with a weight value of 3, a total of 10 and a percentage of 100, a Warning
        // scores 2.4/10*100 = 24 out of a maximum of 30.
        var normalizedScore = score / totalMaxScore * normalizedPercentage;
        var maximumScore = (double)impactValue / totalMaxScore * normalizedPercentage;
        return (normalizedScore, maximumScore);
    }

    /// <summary>
    /// Maps assessment severity to score contribution.
    /// </summary>
    public static double MapScore(AssessmentSeverity assessmentSeverity, int maxScore) =>
        assessmentSeverity switch
        {
            AssessmentSeverity.Warning => maxScore * 0.8,
            AssessmentSeverity.Error => 0,
            _ => maxScore
        };

}
