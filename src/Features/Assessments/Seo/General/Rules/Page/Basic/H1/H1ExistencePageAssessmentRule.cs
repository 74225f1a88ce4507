/*
 * Declares the high-impact basic SEO rule for the main heading under a fixed GUID. It hands the
 * injected page checkers to the base rule.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.H1;

/// <summary>
/// Rule for checking page H1 heading existence.
/// </summary>
internal class H1ExistencePageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    /// <summary>
    /// The raw string value of the unique identifier for this rule.
    /// </summary>
    public const string IdRaw = "f16f909d-9276-422d-bd6f-7af7f723742c";

    /// <summary>
    /// The unique identifier for this rule.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    public H1ExistencePageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;

    public override AssessmentCategory Category => AssessmentCategory.SeoBasic;

    public override string Subject => "h1";

    /// <summary>
    /// Only the existence check type is listed. The expression body returns a new set on every
    /// read, unlike the title and meta description rules, which build theirs once.
    /// </summary>
    public override HashSet<string> CheckTypes => ["existence"];

    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override string SuccessLocalizationKey => "valid";

    public override AssessmentType AssessmentType => AssessmentType.Seo;
}
