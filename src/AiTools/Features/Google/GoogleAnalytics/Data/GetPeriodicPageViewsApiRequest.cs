/*
 * Page-view request over several DateRanges with a GscPeriodType alongside; the ranges default to
 * an empty sequence, never null.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPeriodicPageViewsApiRequest : GetPageViewsApiRequestBase
{
    public GscPeriodType PeriodType { get; set; }
    public IEnumerable<DateRange> DateRanges { get; set; } = [];
}
