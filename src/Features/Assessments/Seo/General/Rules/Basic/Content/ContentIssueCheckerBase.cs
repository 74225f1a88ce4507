/*
 * Shared base for the content checkers that fixes their Subject and builds details carrying the
 * word count and the minimum word count shown to editors. These details set no property path and
 * no link target.
 */
using CoreConstants = Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.GeneralSeoConstants.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.Content;

internal abstract class ContentIssueCheckerBase : GeneralSeoIssueCheckerBase
{
    public override string Subject => GeneralSeoConstants.Subjects.Content;

    protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(
        GeneralSeoPageAssessmentContext context,
        string localizationKey, 
        int wordCount,
        int minWordCount)
    {
        return CreateAssessmentDetails(localizationKey, null, null, new Dictionary<string, object?>
        {
            { CoreConstants.WordCount, wordCount },
            { CoreConstants.MinWordCount, minWordCount },
        });
    }
}
