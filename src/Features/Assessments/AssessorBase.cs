/*
 * Runs every rule whose category is in the subclass's AssessmentCategories and whose
 * AssessmentType equals the context's Type, and nests each rule's results by category, then by
 * rule Id. Both entry points do the same work: AssessAsync awaits the rules one at a time, while
 * AssessInParallelAsync starts each rule on the thread pool and merges the results once all have
 * finished. Both give every rule the summed ImpactScore of the selected rules. They end by
 * flattening all results into (Score, MaxScore) pairs for AssessmentScoreCalculator.
 */
using System.Runtime.CompilerServices;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

internal abstract class AssessorBase<TAssessmentRule, TAssessmentContext>(IEnumerable<TAssessmentRule> assessmentRules) : IAssessor<TAssessmentContext>
    where TAssessmentRule : IAssessmentRule<TAssessmentContext>
    where TAssessmentContext : IAssessmentContext

{
    public abstract HashSet<AssessmentCategory> AssessmentCategories { get; }

    public async Task<(double totalScore, Dictionary<AssessmentCategory, Dictionary<Guid, List<AssessmentResult>>> results)> AssessAsync(
        TAssessmentContext context,
        CancellationToken cancellationToken)
    {
        var rules = assessmentRules
                        .Where(x => AssessmentCategories.Contains(x.Category) &&
                                    context.Type == x.AssessmentType)
                        .ToList();

        // Every rule receives this shared total; with three selected rules of ImpactScore 2, 3 and
        // 5, each rule gets 10. An empty selection passes 0 and returns an empty dictionary.
        var totalImpactScore = rules.Sum(x => x.ImpactScore);

        var results = new Dictionary<AssessmentCategory, Dictionary<Guid, List<AssessmentResult>>>();

        foreach (var rule in rules)
        {
            await foreach (var (scoreResult, _) in rule.AssessAsync(context, totalImpactScore)
                .WithCancellation(cancellationToken))
            {
                // The category and rule entries are created only when a result arrives, so a rule
                // that yields nothing leaves no empty list. This matches the parallel path's Count
                // > 0 filter.
                if (!results.TryGetValue(rule.Category, out var categoryDictionary))
                {
                    categoryDictionary = new Dictionary<Guid, List<AssessmentResult>>();
                    results[rule.Category] = categoryDictionary;
                }

                if (!categoryDictionary.TryGetValue(rule.Id, out var ruleResults))
                {
                    ruleResults = [];
                    categoryDictionary[rule.Id] = ruleResults;
                }

                ruleResults.Add(scoreResult);
            }
        }

        return (CalculateTotalScore(results), results);
    }

    public async Task<(double totalScore, Dictionary<AssessmentCategory, Dictionary<Guid, List<AssessmentResult>>> results)> AssessInParallelAsync(TAssessmentContext context, CancellationToken cancellationToken)
    {
        var rules = assessmentRules.Where(r =>
            AssessmentCategories.Contains(r.Category) &&
            context.Type == r.AssessmentType).ToList();

        var totalImpactScore = rules.Sum(x => x.ImpactScore);

        // Each rule runs on its own thread-pool task against the same context, so the context is
        // read concurrently. If the token is cancelled before a task starts, Task.WhenAll throws
        // instead of returning partial results.
        var assessmentTasks = rules.Select(rule => Task.Run(async () =>
        {
            var ruleResults = new List<AssessmentResult>();

            await foreach (var (scoreResult, _) in rule.AssessAsync(context, totalImpactScore).WithCancellation(cancellationToken))
            {
                ruleResults.Add(scoreResult);
            }

            return (ruleId: rule.Id, category: rule.Category, ruleResults);
        }, cancellationToken));

        var assessmentResults = await Task.WhenAll(assessmentTasks);

        // Unlike the sequential path, two rules that share an Id within one category make the
        // inner ToDictionary throw instead of merging their lists.
        var results = assessmentResults
                      .Where(r => r.ruleResults.Count > 0)
                      .GroupBy(r => r.category)
                      .ToDictionary(categoryGroup => categoryGroup.Key,
                                    categoryGroup => categoryGroup.ToDictionary(ruleResult => ruleResult.ruleId,
                                                                                ruleResult => ruleResult.ruleResults));


        return (CalculateTotalScore(results), results);
    }

    private static double CalculateTotalScore(Dictionary<AssessmentCategory, Dictionary<Guid, List<AssessmentResult>>> results)
    {
        return AssessmentScoreCalculator.Calculate(results.SelectMany(x => x.Value.Values).SelectMany(x => x).Select(x => (x.Score, x.MaxScore)));
    }
}
