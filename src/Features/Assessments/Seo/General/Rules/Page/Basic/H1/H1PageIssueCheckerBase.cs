/*
 * Base class that gives every H1 issue checker the subject "h1".
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.H1;

/// <summary>
/// Base class for H1 issue checkers.
/// </summary>
internal abstract class H1PageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => "h1";
}
