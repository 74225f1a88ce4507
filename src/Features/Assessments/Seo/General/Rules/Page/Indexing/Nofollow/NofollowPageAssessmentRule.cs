/*
 * Declares the nofollow rule in the SEO indexing category with critical impact and the valid
 * success key, handing the injected checkers to GeneralPageSeoAssessmentRuleBase without
 * overriding RunAllCheckers.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Framework.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Nofollow;

internal class NofollowPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "46b32874-c72e-404e-b897-e7614a5ac354";

    public static readonly Guid IdValue = new(IdRaw);

    /// <summary>
    /// Holds one empty-string entry, as the noindex and sitemap rules do, rather than a named check
    /// type.
    /// </summary>
    public override HashSet<string> CheckTypes { get; } = [""];

    public NofollowPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoIndexing;
    public override string Subject => SeoSubjects.Nofollow;
    public override ImpactWeight ImpactWeight => ImpactWeight.Critical;
    public override AssessmentType AssessmentType => AssessmentType.Seo;
    public override string SuccessLocalizationKey => AssessmentTranslationKeys.Valid;
}
