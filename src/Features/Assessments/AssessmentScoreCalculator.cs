/*
 * Totals the (Score, MaxScore) pairs of one assessment into a score out of
 * SiteScoreConstants.MaxScore, the same way the site score query does: no results give the full
 * score, a zero maximum gives 0, and otherwise Score 45 over MaxScore 60 gives 75.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

internal static class AssessmentScoreCalculator
{
    public static double Calculate(IEnumerable<(double Score, double MaxScore)> scores)
    {
        var list = scores.ToList();
        if (list.Count == 0)
        {
            return SiteScoreConstants.MaxScore;
        }

        var maxScore = list.Sum(x => x.MaxScore);
        return maxScore <= 0 ? 0 : list.Sum(x => x.Score) / maxScore * SiteScoreConstants.MaxScore;
    }
}
