/*
 * Reports whether the page URL appears among the URLs collected from sitemaps: an error with
 * details when it is absent, a pass when it is found. CheckAsync first returns the null result
 * when no redirect chain was recorded, and only then asks IsPageInSitemap.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Framework.Localization;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Sitemap;

internal class SitemapChecker : SitemapPageIssueCheckerBase
{
    public const string IdRaw = "cd7abe84-6219-4984-a45a-72069edb50bb";

    public static readonly Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;
    public override string CheckType => SeoIssueCheckTypes.Default;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentPriority Priority => AssessmentPriority.High;
    public override AssessmentScope Scope => AssessmentScope.Public;

    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        // The guard reads RedirectChains, not the sitemap list, so a page with an empty or missing
        // chain is never compared against sitemaps.
        if(context.RedirectChains == null || context.RedirectChains.Count == 0)
        {
            return NullAssessmentResult();
        }
        
        if(!IsPageInSitemap(context.Url, context.PageUrlsInSitemaps!))
        {
            return CreateAssessmentResultTask(AssessmentSeverity.Error, AssessmentTranslationKeys.Missing, totalMaxScore, normalizedPercentage, null, CreateAssessmentDetails(AssessmentTranslationKeys.Missing));
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, AssessmentTranslationKeys.Valid, totalMaxScore, normalizedPercentage); 
    }

    public bool IsPageInSitemap(string currentPageUrl, List<string> allPageUrlInSitemaps)
    {
        var normalizeCurrentPageUrl = currentPageUrl.ToLower();
        var normalizeCurrentPageUrlWithNoTrailingSlash = currentPageUrl.ToLower().TrimEnd('/');
        return allPageUrlInSitemaps.Contains(normalizeCurrentPageUrl) || allPageUrlInSitemaps.Contains(normalizeCurrentPageUrlWithNoTrailingSlash);
    }
}
