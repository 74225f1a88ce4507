/*
 * Defines the record of analytics figures kept for one AI traffic source inside the Google
 * Analytics data service. It holds the source name, sessions and engaged sessions as decimals, and
 * users as a whole number.
 */
using System.Security.Cryptography;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.App;
using Google.Analytics.Data.V1Beta;
using DataDateRange = Google.Analytics.Data.V1Beta.DateRange;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
    {
        /// <summary>
        /// Because the class is private and nested, only this partial service class can create or
        /// read these items.
        /// </summary>
        private sealed class AiTrafficSourceMetricItem
        {
            public string Source { get; init; }
            public decimal Sessions { get; init; }
            public int Users { get; init; }
            public decimal EngagedSessions { get; init; }
        }
    }
}
