/*
 * Adds the country to the shared traffic figures for one row.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record AiTrafficTopCountryApiItem : AiTrafficTopMetricsApiModel
    {
        public string Country { get; set; } = string.Empty;
    }
}
