/*
 * Result holding the key event names for an analytics property; empty by default.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin
{
    public record GetGoogleAnalyticsKeyEventsApiResults
    {
        /// <summary>
        /// Defaults to an empty array, so readers never see null unless it is set to null.
        /// </summary>
        public IReadOnlyCollection<string> EventNames { get; set; } = Array.Empty<string>();
    }
}
