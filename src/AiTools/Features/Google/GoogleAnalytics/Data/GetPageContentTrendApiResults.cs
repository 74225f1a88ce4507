/*
 * Wraps a page's trend rows in the shared analytics result record, and Items starts empty so
 * readers need no null check.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageContentTrendApiResults : GoogleAnalyticsDataApiResults
    {
        public IEnumerable<GetPageContentTrendApiItem> Items { get; set; } = Array.Empty<GetPageContentTrendApiItem>();
    }
}
