/*
 * Service kinds with fixed values. Zero and one match GoogleServiceType's numbers.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public enum ServiceType
{
    GoogleSearchConsole = 0,

    GoogleAnalytics = 1,

    GoogleAds = 2
}
