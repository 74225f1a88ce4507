/*
 * A Google Analytics list result with the property quota the report consumed.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public class GoogleAnalyticsListResponse<T> : ListResponse<T>
{
    public GoogleAnalyticsPropertyQuotaModel? PropertyQuota { get; set; }
}
