/*
 * Holds the view count of a page, given as one string, for a single date.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
public class PageViews
{
    public string Page { get; set; } = string.Empty;
    public decimal Views { get; set; }
    public DateTime Date { get; set; }
}
