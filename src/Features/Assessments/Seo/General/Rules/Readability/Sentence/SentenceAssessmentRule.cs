/*
 * Declares the readability rule for the sentence subject, weighted Moderate, which uses "valid" as
 * its success localization segment.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Readability.Sentence;

internal class SentenceAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers) : GeneralSeoAssessmentRuleBase(issueCheckers)
{
    public override string Category => "readability";
    public override string Subject => "sentence";
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
    public override string SuccessLocalizationKey => "valid";
}
