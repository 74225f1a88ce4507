/*
 * Declares the sitemap presence rule in the SEO indexing category with high impact and the valid
 * success key, passing the injected checkers to GeneralPageSeoAssessmentRuleBase.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Framework.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Sitemap;

internal class SitemapPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "f5ccd4f5-c2dd-4cf9-81a8-273dedd36178";

    public static readonly Guid IdValue = new(IdRaw);

    public override HashSet<string> CheckTypes { get; } = [""];

    public SitemapPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoIndexing;
    public override string Subject => SeoSubjects.SitemapsPage;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentType AssessmentType => AssessmentType.Seo;
    /// <summary>
    /// Set true here, as in the redirect and status code rules, but not in the noindex, nofollow,
    /// dead-end or content rules.
    /// </summary>
    public override bool RunAllCheckers => true;
    public override string SuccessLocalizationKey => AssessmentTranslationKeys.Valid;
}
