/*
 * Session count for one channel group in a location's acquisition mix.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GeographicLocationAcquisitionMixApiItem
{
    public string ChannelGroup { get; set; } = string.Empty;

    public int Sessions { get; set; }
}
