/*
 * Declares the noindex rule in the SEO indexing category with critical impact and the valid
 * success key. RunAllCheckers is not overridden, and the injected checkers go to
 * GeneralPageSeoAssessmentRuleBase.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Framework.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Noindex;

internal class NoindexPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "29eae297-994e-458b-8219-5e9c964da2e2";

    public static readonly Guid IdValue = new(IdRaw);

    /// <summary>
    /// A single empty-string entry rather than a named check type such as
    /// SeoIssueCheckTypes.Length.
    /// </summary>
    public override HashSet<string> CheckTypes { get; } = [""];

    public NoindexPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoIndexing;
    public override string Subject => SeoSubjects.Noindex;
    public override ImpactWeight ImpactWeight => ImpactWeight.Critical;
    public override AssessmentType AssessmentType => AssessmentType.Seo;
    public override string SuccessLocalizationKey => AssessmentTranslationKeys.Valid;
}
