/*
 * Base for content freshness checkers; it fixes their Subject to the same "contentFreshness" value
 * the rule reports.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.ContentFreshness;

internal abstract class ContentFreshnessPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => "contentFreshness";
}
