/*
 * Flags a page as a dead end when it has rendered HTML but no outgoing links, internal or
 * external. A page with at least one link passes. The check reads only the prepared link lists and
 * does not parse the HTML itself.
 */
using System;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.DeadEndPage;

internal class DeadEndPageChecker : DeadEndPagePageIssueCheckerBase
{
    public const string IdRaw = "3909a7bd-1898-4e4d-a547-3ff8af659fa9";

    public static Guid IdValue = new(IdRaw);
    public override Guid Id => IdValue;
    public override string CheckType => AssessmentConstants.CheckTypes.Empty;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentPriority Priority => AssessmentPriority.High;
    public override AssessmentScope Scope => AssessmentScope.Public;

    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore,  double normalizedPercentage)
    {
        // With no HTML the check returns a null result, which is neither a pass nor an error.
        if (string.IsNullOrWhiteSpace(context.Html))
        {
            return Task.FromResult<AssessmentResult>(null);
        }

        // A missing link collection is treated like two empty lists. Example: 0 internal and 3
        // external links pass, while 0 and 0 give the error with a deadEnd detail.
        if (context.ContentAssessmentLinks == null ||
            (context.ContentAssessmentLinks.InternalLinks.Count == 0 && context.ContentAssessmentLinks.ExternalLinks.Count == 0))
        {
            var details = CreateAssessmentDetails(DeadEndPageConstants.Localization.DeadEnd);

            return CreateAssessmentResultTask(AssessmentSeverity.Error, DeadEndPageConstants.Localization.DeadEnd, totalMaxScore, normalizedPercentage,
                details: details);
        }
        
        return CreateAssessmentResultTask(AssessmentSeverity.Pass, AssessmentConstants.Localization.Valid,
            totalMaxScore, normalizedPercentage);
    }
}
