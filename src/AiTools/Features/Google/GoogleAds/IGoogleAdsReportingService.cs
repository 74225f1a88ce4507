/*
 * Returns campaign performance rows for one customer under a request context. The period is given
 * as from and to DateOnly values, which carry no time-of-day part.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

public interface IGoogleAdsReportingService
{
    Task<IReadOnlyList<GoogleAdsCampaignPerformance>> GetCampaignPerformanceAsync(
        GoogleAdsRequestContext context,
        string customerId,
        DateOnly from,
        DateOnly to,
        CancellationToken cancellationToken = default);
}
