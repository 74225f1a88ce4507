/*
 * Declares the high-impact basic SEO rule for the page title under a fixed GUID. It hands the
 * injected page checkers to the base rule.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.Titles;

/// <summary>
/// Rule for checking page titles.
/// </summary>
internal class TitlePageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    /// <summary>
    /// The raw string value of the unique identifier for this rule.
    /// </summary>
    public const string IdRaw = "0a8bd48a-26cf-427f-ae06-436ffab2757f";

    /// <summary>
    /// The unique identifier for this rule.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    /// <summary>
    /// These strings match the CheckType values of the title checkers: "existence" for the missing
    /// and multiple-title checks, and "length" for the length check.
    /// </summary>
    public override HashSet<string> CheckTypes { get; } =
    [
        "existence",
        "length",
    ];

    public TitlePageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;

    public override AssessmentCategory Category => AssessmentCategory.SeoBasic;

    public override string Subject => "title";

    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override AssessmentType AssessmentType => AssessmentType.Seo;

    /// <summary>
    /// Key used for the rule's success message.
    /// </summary>
    public override string SuccessLocalizationKey => "valid";
}
