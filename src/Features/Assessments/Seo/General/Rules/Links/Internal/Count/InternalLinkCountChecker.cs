/*
 * Grades how many internal links a page has and returns one result with a severity and a
 * localization key. The count comes from the links collected in the page context. The branches are
 * tested in order, so each count falls into exactly one band: none, five or fewer, 100 or more, or
 * in between.
 */
using CoreConstants = Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.GeneralSeoConstants.Localization;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links.Internal.Count;

using static InternalLinkConstants.Count.Localization;

internal sealed class InternalLinkCountChecker : InternalLinkIssueCheckerBase
{
    public override string CheckType => InternalLinkConstants.Count.CheckType;
    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        var links = context.ContentAssessmentLinks;

        // A null link collection is treated the same as an empty one. Both give Error with
        // NoInternalLinks, and no count is attached.
        if(links == null || links.InternalLinks.Count <= 0)
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Error,
                NoInternalLinks,
                totalMaxScore,
                normalizedPercentage,
                null,
                CreateAssessmentDetails(NoInternalLinks));
        }

        // Shared by the remaining outcomes so the message can show the count.
        var messageData = new Dictionary<string, object?>
        {
            { InternalLinkConstants.Count.AdditionalData.Count, links.InternalLinks.Count }
        };

        // Example: 3 links give Warning TooFew, and the details repeat the count under their own
        // key.
        if(links.InternalLinks.Count <= 5)
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Warning,
                TooFew,
                totalMaxScore,
                normalizedPercentage,
                messageData,
                CreateAssessmentDetails(
                    TooFew,
                    null,
                    null,
                    new Dictionary<string, object?>
                    {
                        { InternalLinkConstants.Count.AdditionalData.AssessmentDetails.Count, links.InternalLinks.Count }
                    }));
        }

        // Example: 100 links give Error TooMany, while 99 fall through to Pass.
        if(links.InternalLinks.Count >= InternalLinkConstants.Count.Threshold)
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Error,
                TooMany,
                totalMaxScore,
                normalizedPercentage,
                messageData);
        }

        return CreateAssessmentResultTask(
            AssessmentSeverity.Pass,
            Valid,
            totalMaxScore,
            normalizedPercentage,
            messageData);
    }
}
