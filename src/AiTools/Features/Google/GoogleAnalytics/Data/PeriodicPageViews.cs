/*
 * Holds the view count of a page, given as one string, over a start-to-end period, tagged with the
 * kind of period as a GscPeriodType.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
public class PeriodicPageViews
{
    public string Page { get; set; } = string.Empty;
    public decimal Views { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public GscPeriodType PeriodType { get; set; }
}
