/*
 * Requests conversion rates per traffic source over several windows, grouped by period.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionConversionRateApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string?> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

    public IEnumerable<DateRange> DateRanges { get; set; } = [];

    /// <summary>
    /// Has no initializer, so it holds the enum's zero value unless the caller sets it.
    /// </summary>
    public GscPeriodType PeriodType { get; set; }
}
