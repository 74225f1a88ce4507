/*
 * Declares the dead-end page rule: a fixed identity, the SEO links category, high impact and the
 * valid success key. The injected issue checkers go straight to GeneralPageSeoAssessmentRuleBase,
 * which holds them.
 */
using EPiServer.Framework.Localization;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.DeadEndPage;

internal class DeadEndPagePageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    /// <summary>
    /// IdValue is parsed from this string once, when the type is initialized, and Id returns it.
    /// </summary>
    public const string IdRaw = "9924757c-e24c-4d13-9051-565aae76f750";

    public static Guid IdValue = new(IdRaw);


    public override HashSet<string> CheckTypes { get; } = [""];

    public DeadEndPagePageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoLinks;
    public override string Subject => SeoSubjects.DeadEndPage;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentType AssessmentType => AssessmentType.Seo;

    public override string SuccessLocalizationKey => AssessmentTranslationKeys.Valid;
}
