/*
 * Gives issue checkers a shared base: subclasses supply Id, Subject, CheckType and ImpactWeight,
 * and override ordering, priority and scope when the defaults do not fit. The generic layer adds
 * only the typed CheckAsync. The non-generic base turns a severity into a scored result whose
 * messages are localization keys built from Subject and CheckType. GetTargetPropertyPath and the
 * detail helpers let a check point editors to the property that needs attention.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

/// <summary>
/// The totalMaxScore and normalizedPercentage parameters match those of CreateAssessmentResult,
/// which passes them to PageScoreCalculator.
/// </summary>
internal abstract class IssueCheckerBase<TPageAssessmentContext> : IssueCheckerBase, IIssueChecker<TPageAssessmentContext>
    where TPageAssessmentContext : IPageAssessmentContext
{
    public abstract Task<AssessmentResult> CheckAsync(
        TPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage);
}

internal abstract class IssueCheckerBase : IIssueChecker
{
    public abstract Guid Id { get; }

    public abstract string Subject { get; }

    public virtual int ExecutionOrder => 0;

    public virtual AssessmentPriority Priority => AssessmentPriority.Medium;

    public abstract string CheckType { get; }

    public virtual AssessmentScope Scope => AssessmentScope.All;

    public abstract ImpactWeight ImpactWeight { get; }

    /// <summary>
    /// Each read builds a new empty list, so anything added to the returned list is lost on the
    /// next access. An override must return its own list to report preconditions.
    /// </summary>
    public virtual List<PreconditionResult> PassedPreconditions => [];
    public virtual List<PreconditionResult> FailedPreconditions => [];

    public string BuildMessageKey(string localizationSegmentKey)
    {
        return AssessmentLocalization.BuildMessageKey(Subject, CheckType, localizationSegmentKey);
    }

    /// <summary>
    /// Appends "Suggestion" to the segment before building the key, so the segment "Missing"
    /// resolves under "MissingSuggestion" for the same Subject and CheckType.
    /// </summary>
    public string BuildAssessmentDetailMessageKey(string localizationSegmentKey)
    {
        return BuildMessageKey($"{localizationSegmentKey}Suggestion");
    }

    protected Task<AssessmentResult> CreateAssessmentResultTask(
        AssessmentSeverity severity,
        string localizationKey,
        int totalMaxScore,
        double normalizedPercentage,
        Dictionary<string, object> additionalData = null,
        IEnumerable<AssessmentDetail> details = null)
    {
        return Task.FromResult(CreateAssessmentResult(
                                   severity,
                                   localizationKey,
                                   totalMaxScore,
                                   normalizedPercentage,
                                   additionalData,
                                   details));
    }

    /// <summary>
    /// PageScoreCalculator derives both the awarded score and the maximum score from the severity,
    /// this checker's ImpactWeight, totalMaxScore and normalizedPercentage. Message holds the built
    /// key, not translated text.
    /// </summary>
    protected AssessmentResult CreateAssessmentResult(
        AssessmentSeverity severity,
        string localizationKey,
        int totalMaxScore,
        double normalizedPercentage,
        Dictionary<string, object> additionalData = null,
        IEnumerable<AssessmentDetail> details = null)
    {
        var (normalizedScore, maxScore) = PageScoreCalculator.CalculateNormalizedScores(
            severity,
            ImpactWeight,
            totalMaxScore,
            normalizedPercentage);

        return new AssessmentResult
               {
                   Severity = severity,
                   Message = BuildMessageKey(localizationKey),
                   AdditionalData = additionalData,
                   AssessmentDetails = details,
                   Score = normalizedScore,
                   MaxScore = maxScore
               };
    }

    /// <summary>
    /// Returns an already completed task whose result is null, for a check that has no result to
    /// report.
    /// </summary>
    protected Task<AssessmentResult> NullAssessmentResult()
    {
        return Task.FromResult<AssessmentResult>(null);
    }

    protected string GetTargetPropertyPath(IContent content, ContentIssueType contentIssueType)
    {
        if (content == null)
        {
            return null;
        }

        // The loader is resolved from the service locator on every call rather than injected, and
        // a null loader makes the method return null.
        var contentIssuePropertyLoader = ServiceLocator.Current.GetInstance<IContentIssuePropertyLoader>();

        if (contentIssuePropertyLoader == null)
        {
            return null;
        }

        // Loads entries for this single issue type and takes the first one whose ContentTypeId
        // matches the content's type. No match, or a match without a TargetPropertyName, yields
        // null.
        var contentIssueProperty = contentIssuePropertyLoader.Load([contentIssueType])
                                                             .FirstOrDefault(x => x.ContentTypeId == content.ContentTypeID);

        return contentIssueProperty?.TargetPropertyName == null
                   ? null
                   : contentIssueProperty.TargetPropertyName;
    }

    /// <summary>
    /// Because this is an iterator, the single detail is built only when the sequence is
    /// enumerated, and each enumeration builds a fresh AssessmentDetail.
    /// </summary>
    protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(string messageLocalizationKey,
                                                                    string propertyPath = null,
                                                                    string contentEditorialUrl = null,
                                                                    Dictionary<string, object> messageData = null)
    {
        yield return CreateAssessmentDetail(messageLocalizationKey, propertyPath, contentEditorialUrl, messageData);
    }

    /// <summary>
    /// Message becomes the suggestion key, so "Missing" is stored as the key for
    /// "MissingSuggestion". The path, URL and data are set as given and may be null.
    /// </summary>
    protected AssessmentDetail CreateAssessmentDetail(string messageLocalizationKey,
                                                      string propertyPath = null,
                                                      string contentEditorialUrl = null,
                                                      Dictionary<string, object> additionalData = null)
    {
        return new AssessmentDetail
               {
                   Message = BuildAssessmentDetailMessageKey(messageLocalizationKey),
                   PropertyPath = propertyPath,
                   ContentEditorialUrl = contentEditorialUrl,
                   AdditionalData = additionalData
               };
    }
}
