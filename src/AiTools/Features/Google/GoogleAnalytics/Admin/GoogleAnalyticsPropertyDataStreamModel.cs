/*
 * Holds one data stream of an analytics property for the assistant; its strings start empty, so
 * they are never null unless set so.
 */
using Google.Analytics.Admin.V1Beta;
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin
{
    public record GoogleAnalyticsPropertyDataStreamModel
    {
        public string DataStream { get; set; } = string.Empty;
        public string DefaultUri { get; set; } = string.Empty;
        public string DataStreamId { get; set; } = string.Empty;
        public string PropertyId { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        /// <summary>
        /// Left unset, this holds the Admin API enum's zero value.
        /// </summary>
        public DataStream.Types.DataStreamType Type { get; set; }
    }
}
