/*
 * Declares the redirect rule in the SEO indexing category with critical impact, handing the
 * injected checkers to GeneralPageSeoAssessmentRuleBase.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Framework.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect;

internal class RedirectPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "56038c42-b8db-4e6e-b5a5-aae280cd2c40";

    public static readonly Guid IdValue = new(IdRaw);

    /// <summary>
    /// Names both redirect check types, the ones that RedirectCountChecker and ProtocolChecker
    /// report through CheckType.
    /// </summary>
    public override HashSet<string> CheckTypes { get; } = [SeoIssueCheckTypes.RedirectCount, SeoIssueCheckTypes.Protocol];

    public RedirectPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoIndexing;
    public override string Subject => SeoSubjects.Redirect;
    public override ImpactWeight ImpactWeight => ImpactWeight.Critical;
    public override AssessmentType AssessmentType => AssessmentType.Seo;
    public override bool RunAllCheckers => true;
    /// <summary>
    /// Optimal is the same key both redirect checkers use for a pass.
    /// </summary>
    public override string SuccessLocalizationKey => AssessmentTranslationKeys.Optimal;
}
