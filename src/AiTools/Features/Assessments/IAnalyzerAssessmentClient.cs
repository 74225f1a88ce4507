/*
 * Declares an internal, asynchronous contract for reading assessment results. It covers the latest
 * results listed across site profiles, the latest result and score history for one issue page,
 * rule results and summaries, pages affected by one rule, and deleting a page's results. Every
 * call takes an optional cancellation token. Filters such as site definitions, assessment type and
 * language are optional on the list calls. The lookups for a single issue page take a required,
 * non-nullable assessment type.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;

internal interface IAnalyzerAssessmentClient
{
    /// <summary>
    /// siteProfileIds is the only filter that must be given; site definitions, assessment type and
    /// language all default to null, so a caller passes only the filters it needs.
    /// </summary>
    Task<IReadOnlyCollection<AnalyzerAssessmentListItem>> ListLatestAsync(
        IEnumerable<Guid> siteProfileIds,
        IEnumerable<Guid> siteDefinitionIds = null,
        AssessmentType? assessmentType = null,
        string language = null,
        CancellationToken cancellationToken = default);

    Task<AnalyzerAssessmentResult> GetLatestAsync(
        Guid issuePageId,
        AssessmentType assessmentType,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Besides the issue page id, the signature requires a site definition id and a language, so a
    /// caller holding only the page id cannot make this call.
    /// </summary>
    Task DeleteByIssuePageIdAsync(
        Guid issuePageId,
        Guid siteDefinitionId,
        string language,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<AnalyzerScoreHistoryPoint>> GetScoreHistoryAsync(
        Guid issuePageId,
        AssessmentType assessmentType,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<AnalyzerRuleResult>> GetRuleResultsAsync(
        IEnumerable<Guid> siteProfileIds,
        IEnumerable<Guid> siteDefinitionIds,
        AssessmentType? assessmentType,
        AssessmentRuleResultScope scope,
        string language = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the same filters as GetRuleResultsAsync. Here siteDefinitionIds and the nullable
    /// assessmentType have no default, so they must be passed explicitly, even as null.
    /// </summary>
    Task<AnalyzerRuleSummary> GetRuleSummaryAsync(
        IEnumerable<Guid> siteProfileIds,
        IEnumerable<Guid> siteDefinitionIds,
        AssessmentType? assessmentType,
        AssessmentRuleResultScope scope,
        string language = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the two calls above, this one needs a concrete rule id and a non-nullable assessment
    /// type, and it takes no site definition filter.
    /// </summary>
    Task<IReadOnlyCollection<AnalyzerAffectedPage>> GetAffectedPagesAsync(
        IEnumerable<Guid> siteProfileIds,
        Guid assessmentRuleId,
        AssessmentType assessmentType,
        AssessmentRuleResultScope scope,
        string language = null,
        CancellationToken cancellationToken = default);
}
