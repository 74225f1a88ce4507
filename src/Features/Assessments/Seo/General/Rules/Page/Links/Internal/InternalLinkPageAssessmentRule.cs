/*
 * Registers the internal link assessment as a high-impact SEO links rule that covers both the
 * count and the broken check types. It sets RunAllCheckers to true and uses the valid key as its
 * success message.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal;

internal class InternalLinkPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers)
    : GeneralPageSeoAssessmentRuleBase(issueCheckers)
{
    public const string IdRaw = "f80147d1-f610-4fef-a88a-197131c66bb3";

    public static Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoLinks;
    public override string Subject => InternalLinkConstants.Subject;
    /// <summary>
    /// The set is initialised once per instance, unlike the URL rule's property, which builds a new
    /// set on each read.
    /// </summary>
    public override HashSet<string> CheckTypes { get; } =
    [
        InternalLinkConstants.Count.CheckType,
        InternalLinkConstants.Broken.CheckType
    ];

    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentType AssessmentType => AssessmentType.Seo;
    public override bool RunAllCheckers => true;

    public override string SuccessLocalizationKey => InternalLinkConstants.Localization.Valid;
}
