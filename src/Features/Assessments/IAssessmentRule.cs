/*
 * Contracts for assessment rules. A rule has an identity, a category, a subject, check types,
 * weights and a flag for running all checkers. It streams its results asynchronously, each paired
 * with a double, given the total impact score.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public interface IAssessmentRuleScope
{
    AssessmentScope Scope { get; }
}

public interface IAssessmentRule<in TAssessmentContext> where TAssessmentContext : IAssessmentContext
{
    Guid Id { get; }
    AssessmentCategory Category { get; }
    string Subject { get; }
    HashSet<string> CheckTypes { get; }
    ImpactWeight ImpactWeight { get; }
    AssessmentType AssessmentType { get; }
    int ImpactScore { get; }
    bool RunAllCheckers { get; }

    IAsyncEnumerable<(AssessmentResult, double)> AssessAsync(TAssessmentContext context, int totalImpactScore);
}
