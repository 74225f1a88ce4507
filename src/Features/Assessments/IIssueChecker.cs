/*
 * Describes a single check within a rule: identity, subject and check type, execution order,
 * weight, priority, scope, and passed and failed preconditions. The generic form adds CheckAsync,
 * which receives the total max score and a normalized percentage.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

using Dorvatix.CMS.AiAssistant.Data.Types;

public interface IIssueChecker
{
    Guid Id { get; }
    string Subject { get; }
    string CheckType { get; }
    int ExecutionOrder { get; }
    ImpactWeight ImpactWeight { get; }
    AssessmentPriority Priority { get; }
    AssessmentScope Scope { get; }
    List<PreconditionResult> PassedPreconditions { get; }
    List<PreconditionResult> FailedPreconditions { get; }
}

public interface IIssueChecker<in TAssessmentContext> : IIssueChecker where TAssessmentContext : IAssessmentContext
{
    Task<AssessmentResult> CheckAsync(TAssessmentContext context, int totalMaxScore, double normalizedPercentage);
}
