/*
 * Declares the image alt-text SEO rule: basic SEO category, moderate impact, subject "altText",
 * and success key "valid". The checking itself is done by the base class with the injected issue
 * checkers.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;
using Dorvatix.CMS.AiAssistant.Helpers;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Rules.Page.Images.AltText;

internal class AltTextPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    /// <summary>
    /// Id always returns the static IdValue, which is parsed once from this string constant.
    /// </summary>
    public const string IdRaw = "18aeb37b-7e92-4e6e-928d-d659c3b745b3";

    public static Guid IdValue = new(IdRaw);

    public AltTextPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;

    public override AssessmentCategory Category => AssessmentCategory.SeoBasic;

    public override string Subject => "altText";

    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;

    public override string SuccessLocalizationKey => "valid";

    public override AssessmentType AssessmentType => AssessmentType.Seo;
}
