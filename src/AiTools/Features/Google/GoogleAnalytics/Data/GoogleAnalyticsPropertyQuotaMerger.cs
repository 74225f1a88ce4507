/*
 * Folds several Analytics quota snapshots, such as those returned by separate reports, into one,
 * ignoring null entries and returning null when none remain.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal static class GoogleAnalyticsPropertyQuotaMerger
{
    public static GoogleAnalyticsPropertyQuotaModel? Merge(params GoogleAnalyticsPropertyQuotaModel?[] propertyQuotas)
    {
        var quotas = propertyQuotas.OfType<GoogleAnalyticsPropertyQuotaModel>().ToList();
        if (!quotas.Any())
        {
            return null; // No valid quotas to merge
        }

        // Aggregate seeds with the first quota, so a single quota comes back as that same
        // instance, and each further one is merged pairwise into a new model.
        return quotas.Aggregate((total, current) => new GoogleAnalyticsPropertyQuotaModel
        {
            TokensPerDay = Merge(total.TokensPerDay, current.TokensPerDay),
            TokensPerHour = Merge(total.TokensPerHour, current.TokensPerHour),
            TokensPerProjectPerHour = Merge(total.TokensPerProjectPerHour, current.TokensPerProjectPerHour),
            ConcurrentRequests = Merge(total.ConcurrentRequests, current.ConcurrentRequests),
            ServerErrorsPerProjectPerHour = Merge(total.ServerErrorsPerProjectPerHour, current.ServerErrorsPerProjectPerHour),
            PotentiallyThresholdedRequestsPerHour = Merge(total.PotentiallyThresholdedRequestsPerHour, current.PotentiallyThresholdedRequestsPerHour)
        });
    }

    /// <summary>
    /// Consumed counts add up across reports: consumed 5 with 100 remaining, merged with consumed 3
    /// with 40 remaining, gives consumed 8 and remaining 40.
    /// </summary>
    private static GoogleAnalyticsQuotaStatusModel Merge(GoogleAnalyticsQuotaStatusModel total, GoogleAnalyticsQuotaStatusModel current)
    {
        return new GoogleAnalyticsQuotaStatusModel
        {
            Consumed = total.Consumed + current.Consumed,
            Remaining = Math.Min(total.Remaining, current.Remaining), // Take the lowest remaining quota (most restrictive)
        };
    }
}
