/*
 * Shared body of every assessment rule. A rule owns the checkers whose Subject is its Subject,
 * whose CheckType is one of its CheckTypes (all of them when it lists none) and whose Scope
 * covers the context's scope (public-only checks skip preview HTML). It runs them in
 * ExecutionOrder and yields their results; unless RunAllCheckers is set it stops at the first
 * result that is not a pass. When every result passes and the rule names a
 * SuccessLocalizationKey, it yields one pass result under that key instead.
 * Scores: the rule's share of SiteScoreConstants.MaxScore is ImpactScore / totalImpactScore, and
 * each checker gets its ImpactWeight's part of that share (PageScoreCalculator).
 */
using System.Runtime.CompilerServices;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

internal abstract class AssessmentRuleBase<TIssueChecker, TAssessmentContext>(IEnumerable<TIssueChecker> issueCheckers)
    : IAssessmentRule<TAssessmentContext>
    where TIssueChecker : IIssueChecker<TAssessmentContext>
    where TAssessmentContext : IAssessmentContext
{
    public abstract Guid Id { get; }
    public abstract AssessmentCategory Category { get; }
    public abstract string Subject { get; }
    public virtual HashSet<string> CheckTypes { get; } = [];
    public abstract ImpactWeight ImpactWeight { get; }
    public abstract AssessmentType AssessmentType { get; }
    public virtual int ImpactScore => (int)ImpactWeight;
    public virtual bool RunAllCheckers => false;
    public virtual string? SuccessLocalizationKey => null;

    public async IAsyncEnumerable<(AssessmentResult, double)> AssessAsync(TAssessmentContext context, int totalImpactScore)
    {
        var checkers = issueCheckers
            .Where(x => x.Subject == Subject
                        && (CheckTypes.Count == 0 || CheckTypes.Contains(x.CheckType))
                        && (x.Scope & context.Scope) != 0)
            .OrderBy(x => x.ExecutionOrder)
            .ToList();

        if (checkers.Count == 0 || totalImpactScore <= 0)
        {
            yield break;
        }

        var totalMaxScore = checkers.Sum(x => (int)x.ImpactWeight);
        var normalizedPercentage = (double)ImpactScore / totalImpactScore * SiteScoreConstants.MaxScore;
        var results = new List<AssessmentResult>();

        foreach (var checker in checkers)
        {
            var result = await checker.CheckAsync(context, totalMaxScore, normalizedPercentage);
            if (result is null)
            {
                continue;
            }

            results.Add(result);
            if (!RunAllCheckers && result.Severity != AssessmentSeverity.Pass)
            {
                break;
            }
        }

        if (results.Count > 0 && SuccessLocalizationKey is not null && results.All(x => x.Severity == AssessmentSeverity.Pass))
        {
            var success = new AssessmentResult
            {
                Severity = AssessmentSeverity.Pass,
                Message = AssessmentLocalization.BuildMessageKey(Subject, null, SuccessLocalizationKey),
                Score = results.Sum(x => x.Score),
                MaxScore = results.Sum(x => x.MaxScore)
            };
            yield return (success, success.Score);
            yield break;
        }

        foreach (var result in results)
        {
            yield return (result, result.Score);
        }
    }
}
