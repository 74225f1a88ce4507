/*
 * Runs every injected rule whose Category is listed in SeoCategories against one page context,
 * then returns the summed score and each rule's results grouped by category. Both methods filter
 * the rules and total their ImpactScore first. That total is handed to every rule, so each rule
 * scales its scores against the whole filtered set. AssessAsync runs the rules one after another
 * in injection order. AssessInParallelAsync starts each rule on the thread pool and merges the
 * results after all of them finish.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

internal abstract class PageAssessorBase<TAssessmentRule, TPageAssessmentContext>
: IPageAssessor<TPageAssessmentContext>
where TAssessmentRule : IAssessmentRule<TPageAssessmentContext>
where TPageAssessmentContext : IPageAssessmentContext
{
    private readonly IEnumerable<TAssessmentRule> _assessmentRules;
    /// <summary>
    /// Public and mutable. A rule whose category is missing here is left out of both scoring and
    /// the maximum, so changing the set changes every rule's share.
    /// </summary>
    public HashSet<string> SeoCategories = new() { "basic", "additional", "readability", "links" };

    protected PageAssessorBase(IEnumerable<TAssessmentRule> assessmentRules)
    {
        _assessmentRules = assessmentRules;
    }

    public async Task<(double Score, Dictionary<string, List<AssessmentResult>> ResultsByCategory)> AssessAsync(TPageAssessmentContext context, CancellationToken cancellationToken)
    {
        // Despite the variable name, this holds the filtered rules, not category names.
        var categories = _assessmentRules.Where(x => SeoCategories.Contains(x.Category)).ToList();
        // For example, rules with ImpactScore 3, 2 and 1 give 6, and each rule receives 6 as its
        // maximum.
        var maxImpactScore = categories.Sum(x => x.ImpactScore);
        var resultsByCategory = new Dictionary<string, List<AssessmentResult>>();
        var totalScore = 0.0;

        foreach (var rule in categories)
        {
            // A rule may yield any number of results, and each yielded score is added to the
            // total. Cancellation surfaces as an exception thrown from the enumeration.
            await foreach (var (result, score) in rule.AssessAsync(context, maxImpactScore).WithCancellation(cancellationToken))
            {
                totalScore += score;

                // A category entry is created only when its first result arrives, so categories
                // whose rules yield nothing are absent from the dictionary.
                if (!resultsByCategory.TryGetValue(rule.Category, out var categoryResults))
                {
                    categoryResults = [];
                    resultsByCategory[rule.Category] = categoryResults;
                }
                
                categoryResults.Add(result);
            }
        }

        return (totalScore, resultsByCategory);
    }

    public async Task<(double Score, Dictionary<string, List<AssessmentResult>> ResultsByCategory)> AssessInParallelAsync(TPageAssessmentContext context,
        CancellationToken cancellationToken)
    {
        var categories = _assessmentRules.Where(r => SeoCategories.Contains(r.Category)).ToList();
        var maxImpactScore = categories.Sum(r => r.ImpactScore);

        // Each task keeps its own score and list, so tasks share no mutable state except the
        // context instance that all rules receive at once.
        var tasks = categories.Select(rule => Task.Run(async () =>
        {
            var score = 0.0;
            var results = new List<AssessmentResult>();
                    
            await foreach (var (result, ruleScore) in rule.AssessAsync(context, maxImpactScore)
                               .WithCancellation(cancellationToken))
            {
                score += ruleScore;
                results.Add(result);
            }
            
            return (rule.Category, score, results);
        }, cancellationToken));

        // Waits for every rule. If any task fails, awaiting rethrows its exception and no partial
        // results are returned.
        var resultsArray = await Task.WhenAll(tasks);

        var totalScore = resultsArray.Sum(r => r.score);
        // Rules that share a category are merged in rule order. Unlike the sequential path, a rule
        // that yields nothing still produces its category with an empty list.
        var resultsByCategory = resultsArray
            .GroupBy(r => r.Category)
            .ToDictionary(g => g.Key, g => g.SelectMany(r => r.results).ToList());
                
        return (totalScore, resultsByCategory);
    }
}
