/*
 * Registers the URL assessment as a minor SEO rule in the additional category. The rule is tagged
 * with the URL subject and a single check type, which are the same values UrlChecker reports, and
 * its success message is the valid key.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Urls;

internal class UrlPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "048b0b67-9b02-4aae-b3a5-66c4c01156bd";

    public static Guid IdValue = new(IdRaw);

    public UrlPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoAdditional;
    public override string Subject => UrlConstants.Subject;
    /// <summary>
    /// The property is expression-bodied, so every read builds a new set.
    /// </summary>
    public override HashSet<string> CheckTypes =>
    [
        UrlConstants.CheckType
    ];

    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
    public override AssessmentType AssessmentType => AssessmentType.Seo;

    public override string SuccessLocalizationKey => UrlConstants.Localization.Valid;
}
