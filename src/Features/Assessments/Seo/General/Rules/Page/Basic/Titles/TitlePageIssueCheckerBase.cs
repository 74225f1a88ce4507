/*
 * Gives title checkers the subject "title" and a details helper that points each detail at the
 * content property holding the meta title.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.Titles;

/// <summary>
/// Base class for title issue checkers.
/// </summary>
internal abstract class TitlePageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => "title";

    /// <summary>
    /// Creates assessment details with the full meta title property path.
    /// </summary>
    protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(
        IPageAssessmentContext context,
        string localizationKey,
        Dictionary<string, object>? messageData = null)
    {
        // The path is looked up on the page content for ContentIssueType.MetaTitle. It may be null
        // and is passed on as it is.
        string? targetPropertyPath = GetTargetPropertyPath(context.Content, Data.Types.ContentIssueType.MetaTitle);

        return CreateAssessmentDetails(localizationKey, targetPropertyPath, messageData: messageData);
    }
}
