/*
 * A Google Analytics result with the property quota the report consumed.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public class GoogleAnalyticsResultDataResponse<T> : ResultDataResponse<T>
{
    public GoogleAnalyticsPropertyQuotaModel? PropertyQuota { get; set; }
}
