/*
 * Declares the content rule in the SEO basic category with high impact and the valid success key,
 * handing the injected checkers to GeneralPageSeoAssessmentRuleBase without overriding
 * RunAllCheckers.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Framework.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Content;

internal class ContentPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "1c094caf-b34c-484a-8806-61e82fff4b36";

    public static readonly Guid IdValue = new(IdRaw);

    /// <summary>
    /// Names only the length check type, the one ContentLengthChecker reports through CheckType.
    /// </summary>
    public override HashSet<string> CheckTypes { get; } = [SeoIssueCheckTypes.Length];

    public ContentPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoBasic;
    public override string Subject => SeoSubjects.Content;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override string SuccessLocalizationKey => AssessmentTranslationKeys.Valid;
    public override AssessmentType AssessmentType => AssessmentType.Seo;
}
