/*
 * Gives issue checkers shared helpers for turning a severity into a scored AssessmentResult that
 * carries a localization key. Subclasses supply Subject, CheckType and ImpactWeight. Message keys
 * are built from Subject and CheckType plus a segment. Scores come from PageScoreCalculator, using
 * the checker's weight together with the caller's total maximum and normalized percentage. The
 * generic subclass adds the typed CheckAsync entry point. Other helpers wrap results in completed
 * tasks, signal "no result" with null, and look up which content property an editor should change.
 */
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

internal abstract class PageIssueCheckerBase<TPageAssessmentContext> : PageIssueCheckerBase, IPageIssueChecker<TPageAssessmentContext>
    where TPageAssessmentContext : IPageAssessmentContext
{
    public abstract Task<AssessmentResult> CheckAsync(TPageAssessmentContext context, int totalMaxScore, double normalizedPercentage);
}

internal abstract class PageIssueCheckerBase : IPageIssueChecker
{
    public abstract string Subject { get; }
    public abstract string CheckType { get; }
    public abstract ImpactWeight ImpactWeight { get; }
    public virtual int ExecutionOrder => 0;

    /// <summary>
    /// The key depends on the overridden Subject and CheckType, so both must return their final
    /// values whenever this is called.
    /// </summary>
    protected string BuildMessageKey(string localizationSegmentKey)
    {
        return AssessmentLocalization.BuildMessageKey(Subject, CheckType, localizationSegmentKey);
    }
    
    /// <summary>
    /// Completes synchronously, so checkers with no asynchronous work can still return the Task
    /// shape that CheckAsync requires.
    /// </summary>
    protected Task<AssessmentResult?> CreateAssessmentResultTask(
        AssessmentSeverity assessmentSeverity, 
        string localizationSegmentKey,
        int totalMaxScore,
        double normalizedPercentage,
        Dictionary<string, object>? additionalData = null,
        IEnumerable<AssessmentDetail>? assessmentDetails = null)
    {
        return Task.FromResult(CreateAssessmentResult(assessmentSeverity, localizationSegmentKey, totalMaxScore, normalizedPercentage, additionalData, assessmentDetails));
    }
    
    protected AssessmentResult CreateAssessmentResult(
        AssessmentSeverity assessmentSeverity,
        string localizationSegmentKey,
        int totalMaxScore,
        double normalizedPercentage,
        Dictionary<string, object>? additionalData = null,
        IEnumerable<AssessmentDetail>? assessmentDetails = null)
    {
        // Score and maximum are derived only from severity, this checker's ImpactWeight and the
        // two values passed down by the caller.
        var (score, maxScore) = PageScoreCalculator.CalculateNormalizedScores(assessmentSeverity, ImpactWeight, totalMaxScore, normalizedPercentage);

        // Message holds a localization key, not display text; the text is resolved elsewhere from
        // that key.
        return new AssessmentResult
        {
            Severity = assessmentSeverity,
            Message = BuildMessageKey(localizationSegmentKey),
            Score = score,
            MaxScore = maxScore,
            AdditionalData = additionalData,
            AssessmentDetails = assessmentDetails
        };
    }
        
    /// <summary>
    /// A null result means the check does not apply to this page, so callers must tolerate null.
    /// </summary>
    protected Task<AssessmentResult?> NullAssessmentResult()
    {
        return Task.FromResult<AssessmentResult?>(null);
    }

    protected string? GetTargetPropertyPath(IContent? content, ContentIssueType contentIssueType)
    {
        // With no content there is no content type to match, so the service locator is never
        // touched.
        if (content == null)
        {
            return null;
        }

        // The loader is resolved from the service locator on every call rather than injected.
        var propertyLoader = ServiceLocator.Current.GetInstance<IContentIssuePropertyLoader>();
        
        // Takes the first mapping for this issue type whose ContentTypeId matches the page's
        // content type. If none matches, the method returns null.
        var loadedProperty = propertyLoader?
            .Load(contentIssueType)
            .FirstOrDefault(x => x.ContentTypeId == content.ContentTypeID);
              
        return loadedProperty?.TargetPropertyName != null ? loadedProperty.TargetPropertyName : null;
    }

    /// <summary>
    /// Iterator that yields exactly one detail. The detail is built lazily, and a new one is built
    /// on each enumeration.
    /// </summary>
    protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(
        string messageLocalizationKey,
        string? propertyPath,
        string? contentEditorialUrl,
        Dictionary<string, object>? additionalData = null)
    {
        yield return CreateAssessmentDetail(messageLocalizationKey, propertyPath, contentEditorialUrl, additionalData);
    }

    protected AssessmentDetail CreateAssessmentDetail(
        string messageLocalizationKey,
        string? propertyPath = null,
        string? contentEditorialUrl = null,
        Dictionary<string, object>? additionalData = null)
    {
        // Appends "Suggestion" to the segment, so a segment of "missing" points the detail at the
        // "missingSuggestion" hint, while the result itself uses the plain "missing" key.
        return new AssessmentDetail
        {
            Message = BuildMessageKey(messageLocalizationKey + "Suggestion"),
            PropertyPath = propertyPath,
            ContentEditorialUrl = contentEditorialUrl,
            AdditionalData = additionalData
        };
    }
}
