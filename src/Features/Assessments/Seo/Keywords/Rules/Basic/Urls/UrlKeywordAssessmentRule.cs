/*
 * Declares the URL keyword rule's metadata: fixed Id, keyword-optimization category, "url"
 * subject, one "contain" check type, moderate impact weight and SEO type. The injected checkers
 * are handed to the base constructor.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Urls;

/// <summary>
/// Scores how well the page URL contains the keyword.
/// </summary>
internal class UrlKeywordAssessmentRule : TargetKeywordSeoAssessmentRule
{
    public const string IdRaw = "05a48483-f8e3-493a-bc45-5e0b46af5105";
    public static Guid IdValue = new(IdRaw);
    public override Guid Id => IdValue;
    
    public override AssessmentCategory Category => AssessmentCategory.KeywordOptimization;
    public override string Subject => "url";
    /// <summary>
    /// A new set is created on each read, so callers' changes do not persist.
    /// </summary>
    public override HashSet<string> CheckTypes => new() { "contain" };
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
    public override AssessmentType AssessmentType => AssessmentType.Seo;

    public UrlKeywordAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }
}
