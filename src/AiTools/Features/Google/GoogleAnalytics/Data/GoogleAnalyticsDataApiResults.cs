/*
 * Base record for GA4 data results, with an optional property quota.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public abstract record GoogleAnalyticsDataApiResults
{
    public GoogleAnalyticsPropertyQuotaModel? PropertyQuota { get; set; }
}
