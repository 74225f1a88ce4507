/*
 * Shared base for the meta-description checkers that fixes their Subject and builds details
 * pointing editors at the meta-description property. That property is resolved from
 * context.Content through GetTargetPropertyPath, and no link target is set.
 */
using CoreConstants = Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.GeneralSeoConstants.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.MetaDescriptions;

internal abstract class MetaDescriptionIssueCheckerBase : GeneralSeoIssueCheckerBase
{
    public override string Subject => GeneralSeoConstants.Subjects.MetaDescription;

    protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(
        IPageAssessmentContext context,
        string localizationKey, 
        Dictionary<string, object?>? messageData = null)
    {
        var targetPropertyPath = GetTargetPropertyPath(context.Content, ContentIssueType.MetaDescription);

        return CreateAssessmentDetails(localizationKey, targetPropertyPath, null, messageData);
    }
}
