/*
 * Four data stream types, numbered implicitly, so Unspecified, at 0, is the default value.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

public enum GoogleAnalyticPropertyDataStreamType
{
    Unspecified,
    WebDataStream,
    AndroidAppDataStream,
    IosAppDataStream
}
