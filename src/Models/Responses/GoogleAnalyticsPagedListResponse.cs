/*
 * One page of a Google Analytics list result with the property quota the report consumed.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public class GoogleAnalyticsPagedListResponse<T> : PagedListResponse<T>
{
    public GoogleAnalyticsPropertyQuotaModel? PropertyQuota { get; set; }
}
