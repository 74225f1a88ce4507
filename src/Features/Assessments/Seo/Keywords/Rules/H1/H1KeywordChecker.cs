/*
 * Reports an Error when the target keyword is missing from the page's first H1 and a Pass when it
 * is found, using the Exist or Missing message segment accordingly.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.H1;

internal class H1KeywordChecker : TargetKeywordIssueCheckerBase
{
    public override string Subject => H1KeywordConstants.Subject;
    
    public override string CheckType => H1KeywordConstants.Existence.CheckType;
    
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
    
    public override Task<AssessmentResult?> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        var keywordOccurrences = 0;

        // Only the first heading is examined. With no H1, or with the keyword appearing only in a
        // later H1, the count stays zero and the check errors.
        if (context.H1.Count > 0)
        {
            var firstH1 = context.H1[0];
            keywordOccurrences = CountKeywordOccurrences(firstH1, context.TargetKeyword);
        }

        if (keywordOccurrences <= 0)
        {
            var assessmentDetailData = CreateTargetKeywordAssessmentDetails(context);
            // Unlike the title check, this detail carries no property path or editorial URL, only
            // the keyword data.
            var assessmentDetail = CreateAssessmentDetails(H1KeywordConstants.Existence.Localization.Missing, null, null, assessmentDetailData);
            
            return CreateAssessmentResultTask(AssessmentSeverity.Error, H1KeywordConstants.Existence.Localization.Missing, totalMaxScore, normalizedPercentage, null, assessmentDetail);
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, H1KeywordConstants.Existence.Localization.Exist, totalMaxScore, normalizedPercentage);
    }
}
