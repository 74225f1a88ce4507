/*
 * Page-view request over a single DateRange, which is never null but starts unset.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageViewsApiRequest : GetPageViewsApiRequestBase
{
    public DateRange DateRange { get; set; } = new();
}
