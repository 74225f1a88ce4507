/*
 * Checks every internal link on the page for a broken status and reports how many failed. The link
 * URIs go through LinkStatusChecker concurrently. The result is Error with the broken count in the
 * details, or Pass when none is broken.
 */
using static Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links.Internal.InternalLinkConstants.Broken;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links.Internal.Broken;

internal sealed class InternalLinkBrokenChecker : InternalLinkIssueCheckerBase
{
    private readonly LinkStatusChecker _linkStatusChecker;

    public InternalLinkBrokenChecker(LinkStatusChecker linkStatusChecker)
    {
        _linkStatusChecker = linkStatusChecker;
    }

    public override string CheckType => InternalLinkConstants.Broken.CheckType;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override async Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context, 
        int totalMaxScore,
        double normalizedPercentage)
    {
        var links = context.ContentAssessmentLinks;

        // With no link collection, or with no internal links, this returns null rather than an
        // assessment result.
        if(links == null || links.InternalLinks.Count <= 0)
        {
            return null!;
        }

        // All checks start before any is awaited. If one throws, the awaited WhenAll rethrows and
        // the method ends without a result.
        var results = (await Task.WhenAll(links.InternalLinks
            .Select(l => _linkStatusChecker.CheckAsync(l.Uri))))
            .ToList();

        var broken = results.Where(r => r.Status == LinkStatus.Broken).ToList();

        if(broken.Count > 0)
        {
            // The count goes only into the details; the top-level message data stays null.
            var messageData = new Dictionary<string, object?>
            {
                { AdditionalData.AssessmentDetails.Count, broken.Count }
            };

            return CreateAssessmentResult(
                AssessmentSeverity.Error,
                Localization.Broken,
                totalMaxScore,
                normalizedPercentage,
                null,
                CreateAssessmentDetails(Localization.Broken, null, null, messageData));
        }

        return CreateAssessmentResult(
            AssessmentSeverity.Pass, 
            Localization.Valid, 
            totalMaxScore, 
            normalizedPercentage);
    }
}
