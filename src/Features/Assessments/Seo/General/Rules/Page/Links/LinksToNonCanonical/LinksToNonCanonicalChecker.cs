/*
 * Warns when internal links point at pages that declare a different canonical address. For each
 * internal link in turn, the crawler fetches the canonical link of the target page, and
 * LinkHelpers.IsCanonicalMatch compares that link with the internal link. Mismatching links are
 * collected and listed, comma-separated, in a single detail together with their count. The
 * checker's scope is Public.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.LinksToNonCanonical;

internal class LinksToNonCanonicalChecker : LinksToNonCanonicalPageIssueCheckerBase
{
    public const string IdRaw = "e3d2e8f2-ab00-42d3-8781-8ed409abafe7";

    public static Guid IdValue = new(IdRaw);
    public override Guid Id => IdValue;

    public override string CheckType => AssessmentConstants.CheckTypes.Empty;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentPriority Priority => AssessmentPriority.High;
    public override AssessmentScope Scope => AssessmentScope.Public;

    private CanonicalLinkCrawler _crawler;

    public LinksToNonCanonicalChecker(CanonicalLinkCrawler crawler)
    {
        _crawler = crawler;
    }

    public override async Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        // Without link data no verdict is possible, so the base class's null result is returned;
        // an empty link list instead passes.
        if (context.ContentAssessmentLinks == null)
        {
            return await NullAssessmentResult();
        }

        List<string> linksToNonCanonical = [];
        // Links are checked one after another, each awaiting its own crawl, so the run time grows
        // with the number of links.
        foreach (var internalLink in context.ContentAssessmentLinks.InternalLinks)
        {
            var canonicalInfo = await _crawler.GetCanonicalLinkAsync(internalLink.Uri.AbsoluteUri);
            
            // canonicalInfo is dereferenced directly, so the crawler must return an object for
            // every URL.
            bool isCanonical = LinkHelpers.IsCanonicalMatch(internalLink.Uri, canonicalInfo.Href);
            if (!isCanonical)
            {
                linksToNonCanonical.Add(internalLink.Uri.AbsoluteUri);
            }
        }

        bool found = linksToNonCanonical.Count > 0;
        string localizationKey = found
            ? LinksToNonCanonicalConstants.Localization.HasIssue
            : LinksToNonCanonicalConstants.Localization.Valid;
        
        var severity = found ? AssessmentSeverity.Warning : AssessmentSeverity.Pass;

        // Example: with links /a and /b, where only /b's page names another canonical, errorCount
        // is 1 and UrlList holds /b's absolute URL. With no mismatches, details stay null.
        IEnumerable<AssessmentDetail> details = found ? [
            CreateAssessmentDetail(localizationKey, additionalData: new Dictionary<string, object>
            {
                ["errorCount"] = linksToNonCanonical.Count,
                [LinksToNonCanonicalConstants.AdditionalData.AssessmentDetail.UrlList] = string.Join(", ", linksToNonCanonical),
            })
        ] : null;

        return await CreateAssessmentResultTask(
            severity: severity,
            localizationKey: localizationKey,
            totalMaxScore,
            normalizedPercentage,
            details: details);
    }
}
