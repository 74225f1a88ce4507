/*
 * Extends the shared technology metrics record with a browser name label.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TechnologyBrowserMetricsApiItem : TechnologyMetricsApiItem
{
    public string Browser { get; set; } = string.Empty;
}
