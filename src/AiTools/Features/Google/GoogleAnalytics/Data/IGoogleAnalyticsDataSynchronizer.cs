/*
 * Declares an internal sync step for one site mapping and application, identified by siteName. It
 * returns a string and, unlike the read services, requires its cancellation token.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Google.Apis.Auth.OAuth2;
using Google.Analytics.Data.V1Beta;
using Microsoft.Extensions.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal interface IGoogleAnalyticsDataSynchronizer
{
    Task<string> SyncAsync(SiteMapping siteMapping, UnifiedApplication unifiedApplication, string siteName, CancellationToken cancellationToken);
}
