/*
 * Shared base for the title checkers that fixes their Subject and builds details pointing editors
 * at the meta-title property. That property is resolved from context.Content, the page being
 * assessed, through GetTargetPropertyPath, and no link target is set.
 */
using CoreConstants = Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.GeneralSeoConstants.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.Titles;

internal abstract class TitleIssueCheckerBase : GeneralSeoIssueCheckerBase
{
    public override string Subject => GeneralSeoConstants.Subjects.Title;

    protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(
        IPageAssessmentContext context,
        string localizationKey, 
        Dictionary<string, object?>? messageData = null)
    {
        var targetPropertyPath = GetTargetPropertyPath(context.Content, ContentIssueType.MetaTitle);

        return CreateAssessmentDetails(localizationKey, targetPropertyPath, null, messageData);
    }
}
