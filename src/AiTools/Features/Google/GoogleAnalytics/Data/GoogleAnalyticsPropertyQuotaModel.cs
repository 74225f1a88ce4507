/*
 * Usage quota for an analytics property, held as six consumed/remaining counters for tokens,
 * concurrency, server errors and thresholded requests; every counter starts as a new zeroed
 * instance, so readers never get null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GoogleAnalyticsPropertyQuotaModel
{
    public GoogleAnalyticsQuotaStatusModel TokensPerDay { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel TokensPerHour { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel TokensPerProjectPerHour { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel ConcurrentRequests { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel ServerErrorsPerProjectPerHour { get; set; } = new();
    public GoogleAnalyticsQuotaStatusModel PotentiallyThresholdedRequestsPerHour { get; set; } = new();
}
