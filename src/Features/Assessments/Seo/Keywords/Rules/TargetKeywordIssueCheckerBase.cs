/*
 * Base for target-keyword checkers. It fixes the CheckAsync signature that receives the context
 * and scoring inputs, and it offers overridable helpers for counting case-insensitive keyword
 * occurrences. It also provides helpers that add the keyword to assessment details under the
 * "keyword" key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextHelpers;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules;

internal abstract class TargetKeywordIssueCheckerBase : IssueCheckerBase, ITargetKeywordSeoIssueChecker
{
    public abstract Task<AssessmentResult> CheckAsync(TargetKeywordPageAssessmentContext context, int totalMaxScore, double normalizedPercentage);

    /// <summary>
    /// Counts occurrences of the raw keyword text rather than tokenized words.
    /// </summary>
    protected virtual int CountKeywordOccurrences(string text, string keyword) =>
        TextHelper.CountTextOccurrences(text, keyword, StringComparison.OrdinalIgnoreCase);

    protected virtual KeyValuePair<string, string> AddTargetKeywordAssessmentDetailItem(string keyword) => new("keyword", keyword);

    protected virtual Dictionary<string, object> CreateTargetKeywordAssessmentDetails(TargetKeywordPageAssessmentContext context)
    {
        return new()
        {
            { "keyword", context.TargetKeyword }
        };
    }
}
