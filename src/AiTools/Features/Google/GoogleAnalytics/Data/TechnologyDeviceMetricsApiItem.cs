/*
 * Extends the shared technology metrics record with a device category label.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TechnologyDeviceMetricsApiItem : TechnologyMetricsApiItem
{
    public string DeviceCategory { get; set; } = string.Empty;
}
