/*
 * Two-value service kind. ServiceType repeats these values and adds GoogleAds as two.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public enum GoogleServiceType
{
    GoogleSearchConsole = 0,
    GoogleAnalytics = 1
}
