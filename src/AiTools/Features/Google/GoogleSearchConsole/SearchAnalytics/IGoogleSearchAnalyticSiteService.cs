/*
 * Reads Search Console metrics for one site, given a SiteMapping, application, date range and an
 * isPeriodic flag that has no default. Both methods share one signature and return type, so
 * callers choose between them by method name alone.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

public interface IGoogleSearchAnalyticSiteService
{
    Task<Result<List<SitePageKeywordAnalyticModel>>> GetPageKeywordsMetricsAsync(SiteMapping siteMapping, UnifiedApplication application, DateTime startDate, DateTime endDate, bool isPeriodic, CancellationToken cancellationToken = default);
    Task<Result<List<SitePageKeywordAnalyticModel>>> GetPagesMetricsAsync(SiteMapping siteMapping, UnifiedApplication application, DateTime startDate, DateTime endDate, bool isPeriodic, CancellationToken cancellationToken = default);
}
