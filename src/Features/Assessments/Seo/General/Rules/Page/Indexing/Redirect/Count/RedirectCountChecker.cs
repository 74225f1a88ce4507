/*
 * Grades a page by how many entries its redirect chain holds: one passes as optimal, two warns and
 * three or more is an error, and both failing cases carry the count in their details. No chain
 * gives no result at all.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect.Count;

internal class RedirectCountChecker : RedirectPageIssueCheckerBase
{
    public const string IdRaw = "66bef94d-1f59-44e6-b547-24f27e0298f4";

    public static readonly Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;
    public override string CheckType => SeoIssueCheckTypes.RedirectCount;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentPriority Priority => AssessmentPriority.Medium;
    public override AssessmentScope Scope => AssessmentScope.All;
    public override int ExecutionOrder => RedirectConstants.Count.ExecutionOrder;

    public override Task<AssessmentResult?> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        if(context.RedirectChains == null || context.RedirectChains.Count == 0)
        {
            // Returns a completed task holding null, which is why the return type here is
            // nullable.
            return Task.FromResult<AssessmentResult?>(null);
        }
        
        if(context.RedirectChains.Count >= 2)
        {
            var data = new Dictionary<string, object?> { ["count"] = context.RedirectChains.Count };

            // Both choices split on the same bound; e.g. a count of 2 gives Low with Warning, a
            // count of 4 gives High with Error, and either way the details carry the count.
            var translateKey = context.RedirectChains.Count >= 3 ? AssessmentTranslationKeys.High : AssessmentTranslationKeys.Low;
            var assessmentSeverity = context.RedirectChains.Count >= 3 ? AssessmentSeverity.Error : AssessmentSeverity.Warning;

            return CreateAssessmentResultTask(assessmentSeverity, translateKey, totalMaxScore, normalizedPercentage, null, CreateAssessmentDetails(translateKey, messageData: data));
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, AssessmentTranslationKeys.Optimal, totalMaxScore, normalizedPercentage);}
}
