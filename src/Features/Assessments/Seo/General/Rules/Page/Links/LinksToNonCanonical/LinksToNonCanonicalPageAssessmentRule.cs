/*
 * Registers the non-canonical link assessment as a high-impact SEO links rule. Its single check
 * type, CheckTypes.Empty, is the same one its checker reports, RunAllCheckers is true, and the
 * valid key is its success message.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.LinksToNonCanonical;

internal class LinksToNonCanonicalPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "2dcc6027-f637-4b30-beeb-f09f4ef9e86e";

    public static Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoLinks;
    public override string Subject => LinksToNonCanonicalConstants.Subject;
    /// <summary>
    /// The set is initialised once per instance instead of being rebuilt on each read.
    /// </summary>
    public override HashSet<string> CheckTypes { get; } = [AssessmentConstants.CheckTypes.Empty];
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentType AssessmentType => AssessmentType.Seo;
    public override bool RunAllCheckers => true;
    public override string SuccessLocalizationKey => LinksToNonCanonicalConstants.Localization.Valid;
    
    public LinksToNonCanonicalPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }
}
