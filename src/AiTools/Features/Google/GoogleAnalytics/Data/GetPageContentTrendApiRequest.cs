/*
 * Trend request that takes every field of the page overview request and adds none.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageContentTrendApiRequest : GetPageContentOverviewApiRequest;
}
