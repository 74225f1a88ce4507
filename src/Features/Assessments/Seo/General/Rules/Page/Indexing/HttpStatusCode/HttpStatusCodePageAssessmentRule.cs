/*
 * Declares the HTTP status code rule in the SEO indexing category with critical impact and the
 * valid success key, handing the injected checkers to GeneralPageSeoAssessmentRuleBase.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Framework.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.HttpStatusCode;

internal class HttpStatusCodePageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "84260700-cf12-4293-88bb-62a705529b0a";

    public static readonly Guid IdValue = new(IdRaw);

    /// <summary>
    /// One empty-string entry, as in the noindex, nofollow and sitemap rules.
    /// </summary>
    public override HashSet<string> CheckTypes { get; } = [""];

    public HttpStatusCodePageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoIndexing;
    public override string Subject => SeoSubjects.HttpStatusCode;
    public override ImpactWeight ImpactWeight => ImpactWeight.Critical;
    public override AssessmentType AssessmentType => AssessmentType.Seo;
    /// <summary>
    /// True here, as in the sitemap and redirect rules.
    /// </summary>
    public override bool RunAllCheckers => true;
    public override string SuccessLocalizationKey => AssessmentTranslationKeys.Valid;
}
