/*
 * Records the views of one page path on one host over a period between start and end dates.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record PeriodicPageViewsModel
{
    public string HostName { get; set; } = string.Empty;
    public string PagePath { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal Views { get; set; }
} 
