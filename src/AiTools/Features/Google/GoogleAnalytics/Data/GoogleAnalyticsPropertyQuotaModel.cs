/*
 * The GA4 property quota a report consumed, per quota category.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public class GoogleAnalyticsPropertyQuotaModel
{
    public GoogleAnalyticsQuotaStatusModel TokensPerDay { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel TokensPerHour { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel TokensPerProjectPerHour { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel ConcurrentRequests { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel ServerErrorsPerProjectPerHour { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel PotentiallyThresholdedRequestsPerHour { get; set; } = new();
}

/// <summary>
/// Consumed and remaining units of one quota category.
/// </summary>
public class GoogleAnalyticsQuotaStatusModel
{
    public int Consumed { get; set; }
    public int Remaining { get; set; }
}
