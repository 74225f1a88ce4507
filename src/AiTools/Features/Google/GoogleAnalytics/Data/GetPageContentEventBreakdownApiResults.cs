/*
 * Holds an event breakdown's current total, its previous-period total and per-value rows, with the
 * previous total nullable so a missing comparison stays distinct from zero.
 */
using System;
using System.Collections.Generic;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageContentEventBreakdownApiResults : GoogleAnalyticsDataApiResults
    {
        public long TotalCount { get; set; }

        public long? PreviousTotalCount { get; set; }

        public IEnumerable<PageGa4EventBreakdownApiItem> Items { get; set; } = Array.Empty<PageGa4EventBreakdownApiItem>();
    }
}
