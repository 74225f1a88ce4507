/*
 * Registers the sentence-length check as a moderate-impact SEO readability rule, keyed by the
 * sentence subject, with the valid key as its success message. Unlike the URL and link rules, it
 * does not override the check types here.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Readability.Sentence;

internal class SentencePageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "59cb5e69-a361-4bc9-8c5d-03d143a316c6";

    public static Guid IdValue = new(IdRaw);

    public SentencePageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(
        issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoReadability;
    public override string Subject => SentenceConstants.Subject;
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
    public override AssessmentType AssessmentType => AssessmentType.Seo;

    public override string SuccessLocalizationKey => SentenceConstants.Localization.Valid;
}
