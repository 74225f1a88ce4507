/*
 * Lists three technology dimensions with fixed values zero to two.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public enum TechnologyPerformanceDimension
{
    Browser = 0,
    OperatingSystem = 1,
    ScreenResolution = 2
}
