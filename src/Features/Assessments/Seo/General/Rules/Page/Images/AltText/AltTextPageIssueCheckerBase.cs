/*
 * Base class that gives every alt text checker the subject "altText".
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Images.AltText;

/// <summary>
/// Base class for alt text issue checkers.
/// </summary>
internal abstract class AltTextPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => "altText";
}
