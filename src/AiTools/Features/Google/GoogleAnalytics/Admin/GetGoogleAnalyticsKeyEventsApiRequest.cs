/*
 * Request and result shapes for listing an analytics property's key events for one site mapping.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin
{
    public record GetGoogleAnalyticsKeyEventsApiRequest : GoogleAnalyticsApiRequestBase
    {
        public Guid SiteMappingId { get; set; }
        /// <summary>
        /// Internal, so only code in this assembly sets it.
        /// </summary>
        internal long? DashboardCacheGeneration { get; set; }
        public string PropertyId { get; set; } = string.Empty;
    }
}
