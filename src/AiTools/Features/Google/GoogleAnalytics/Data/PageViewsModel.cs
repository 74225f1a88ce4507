/*
 * Records the views of one page path on one host for one date, compared by value.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record PageViewsModel
{
    public string HostName { get; set; } = string.Empty;
    public string PagePath { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public decimal Views { get; set; }
} 
