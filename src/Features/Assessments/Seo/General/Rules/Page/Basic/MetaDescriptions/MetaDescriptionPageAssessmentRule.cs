/*
 * Declares the high-impact basic SEO rule for the meta description under a fixed GUID. It hands
 * the injected page checkers to the base rule.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.MetaDescriptions;

/// <summary>
/// Rule for checking page meta descriptions.
/// </summary>
internal class MetaDescriptionPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    /// <summary>
    /// The raw string value of the unique identifier for this rule.
    /// </summary>
    public const string IdRaw = "f3dadbc1-aefb-4a0a-a4cc-a7e80c182a85";

    /// <summary>
    /// The unique identifier for this rule.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    /// <summary>
    /// These match the CheckType values of the meta description checkers: "existence" for the
    /// missing and multiple checks, and "length" for the length check.
    /// </summary>
    public override HashSet<string> CheckTypes { get; } =
    [
        "existence",
        "length",
    ];

    public MetaDescriptionPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;

    public override AssessmentCategory Category => AssessmentCategory.SeoBasic;

    public override string Subject => "metaDescription";

    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override AssessmentType AssessmentType => AssessmentType.Seo;

    /// <summary>
    /// Key used for the rule's success message.
    /// </summary>
    public override string SuccessLocalizationKey => "valid";
}
