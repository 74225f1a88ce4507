/*
 * Base class for content checkers that reports under the subject "content". Its helper builds
 * assessment details that carry the measured word count and the required minimum.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Content;

/// <summary>
/// Base class for content issue checkers like word count.
/// </summary>
internal abstract class ContentPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => "content";

    /// <summary>
    /// Puts both numbers into the message data as "wordCount" and "minWordCount". No target
    /// property path is given.
    /// </summary>
    protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(
        GeneralPageSeoAssessmentContext context,
        string localizationKey,
        int wordCount,
        int minWordCount) =>
        CreateAssessmentDetails(
            localizationKey,
            messageData: new Dictionary<string, object> { ["wordCount"] = wordCount, ["minWordCount"] = minWordCount });
}
