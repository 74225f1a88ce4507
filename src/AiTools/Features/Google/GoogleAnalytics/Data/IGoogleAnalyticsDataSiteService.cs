/*
 * Declares an internal, per-site read of page views. The caller supplies the SiteMapping, the
 * UnifiedApplication and a start and end date, and gets back a Result-wrapped list. The periodic
 * variant also takes a GscPeriodType.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;
using Microsoft.Extensions.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal interface IGoogleAnalyticsDataSiteService
{
    Task<Result<List<PageViews>>> GetPageViewsAsync(SiteMapping siteMapping, UnifiedApplication application, DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
    Task<Result<List<PeriodicPageViews>>> GetPeriodicPageViewsAsync(SiteMapping siteMapping, UnifiedApplication application, DateTime startDate, DateTime endDate, GscPeriodType periodType, CancellationToken cancellationToken = default);
}
