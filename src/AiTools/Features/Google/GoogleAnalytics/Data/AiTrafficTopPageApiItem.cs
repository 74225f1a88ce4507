/*
 * Adds the landing page to the shared traffic figures for one row.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record AiTrafficTopPageApiItem : AiTrafficTopMetricsApiModel
    {
        public string LandingPage { get; set; } = string.Empty;
    }
}
