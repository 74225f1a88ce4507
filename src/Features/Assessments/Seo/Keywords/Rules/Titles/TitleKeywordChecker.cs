/*
 * Reports an Error when the target keyword does not occur in the page title and a Pass when it
 * does. An error carries one detail that includes the keyword data from the base class. That
 * detail points at the property mapped to meta titles for the page's content type, so an editor is
 * directed to the field to change.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Titles;

internal class TitleKeywordChecker : TargetKeywordIssueCheckerBase
{
    public override string Subject => TitleKeywordConstants.Subject;
    public override string CheckType => TitleKeywordConstants.Existence.CheckType;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    
    public override Task<AssessmentResult?> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        var keywordOccurrences = 0;

        // A null title leaves the count at zero, so a page without a title is reported as an
        // error.
        if (context.Title != null)
        {
            keywordOccurrences = CountKeywordOccurrences(context.Title, context.TargetKeyword);
        }

        if (keywordOccurrences <= 0)
        {
            var messageData = CreateTargetKeywordAssessmentDetails(context);
            var assessmentDetails = CreateAssessmentDetails(context, TitleKeywordConstants.Existence.Localization.Missing, messageData);
            
            return CreateAssessmentResultTask(AssessmentSeverity.Error, TitleKeywordConstants.Existence.Localization.Missing, totalMaxScore, normalizedPercentage, null, assessmentDetails);
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, TitleKeywordConstants.Existence.Localization.Exist, totalMaxScore, normalizedPercentage);
    }

    /// <summary>
    /// Resolves the property path through the MetaTitle issue mapping and supplies no editorial
    /// URL.
    /// </summary>
    protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(IPageAssessmentContext context, string localizationKey, Dictionary<string, object>? messageData = null)
    {
        var targetPropertyPath = GetTargetPropertyPath(context.Content, ContentIssueType.MetaTitle);
        
        return CreateAssessmentDetails(localizationKey, targetPropertyPath, null, messageData);
    }
}
