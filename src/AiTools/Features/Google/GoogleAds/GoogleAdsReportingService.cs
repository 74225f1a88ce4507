/*
 * Fetches campaign performance for a date range by building a query over campaign and metrics
 * fields and streaming matching rows from the REST client's SearchAsync. Each JSON row is
 * deserialized into the private nested row classes and then mapped to a flat
 * GoogleAdsCampaignPerformance record, with spend converted from micros to currency units.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

/// <summary>
///     API-agnostic campaign reporting snapshot.
/// </summary>
public sealed record GoogleAdsCampaignPerformance(
    string CampaignId,
    string Name,
    string Status,
    long Impressions,
    long Clicks,
    decimal Spend,
    string CurrencyCode);

internal sealed class GoogleAdsReportingService(IGoogleAdsRestClient client) : IGoogleAdsReportingService {
    /// <summary>
    /// Web defaults match camelCase property names without regard to case, and
    /// AllowReadingFromString lets numbers sent as JSON strings, such as "1234", still fill the
    /// long metrics.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) {
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    private readonly IGoogleAdsRestClient _client = client;

    public async Task<IReadOnlyList<GoogleAdsCampaignPerformance>> GetCampaignPerformanceAsync(
        GoogleAdsRequestContext context, string customerId, DateOnly from, DateOnly to,
        CancellationToken cancellationToken = default) {
        // Equal dates are allowed and request a single day.
        if (from > to) {
            throw new ArgumentException("The start date must not follow the end date.");
        }

        // The invariant culture keeps the dates as yyyy-MM-dd whatever the server locale is, and
        // ORDER BY campaign.id asks for rows ordered by campaign id.
        string query = $@"SELECT campaign.id, campaign.name, campaign.status,
            metrics.impressions, metrics.clicks, metrics.cost_micros, customer.currency_code
            FROM campaign WHERE segments.date BETWEEN '{from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}'
            AND '{to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}' ORDER BY campaign.id";
        var rows = new List<GoogleAdsCampaignPerformance>();
        await foreach (JsonElement row in _client.SearchAsync(context, customerId, query, cancellationToken)) {
            // A row that deserializes to null throws, while a row missing the campaign, metrics or
            // customer object keeps the defaults set by the initializers.
            CampaignRow model = row.Deserialize<CampaignRow>(JsonOptions)
                               ?? throw new JsonException("Missing campaign row.");
            // Spend divides micros by one million in decimal, so 2,500,000 becomes 2.5.
            rows.Add(new GoogleAdsCampaignPerformance(model.Campaign.Id, model.Campaign.Name, model.Campaign.Status,
                model.Metrics.Impressions, model.Metrics.Clicks, model.Metrics.CostMicros / 1_000_000m,
                model.Customer.CurrencyCode));
        }

        return rows;
    }

    private sealed class CampaignRow {
        public CampaignData Campaign { get; init; } = new();
        public MetricsData Metrics { get; init; } = new();
        public CustomerData Customer { get; init; } = new();
    }

    private sealed class CampaignData {
        public string Id { get; init; } = "";
        public string Name { get; init; } = "";
        /// <summary>
        /// Rows without a status report "UNKNOWN" rather than an empty string.
        /// </summary>
        public string Status { get; init; } = "UNKNOWN";
    }

    private sealed class MetricsData {
        public long Impressions { get; init; }
        public long Clicks { get; init; }
        public long CostMicros { get; init; }
    }

    private sealed class CustomerData {
        public string CurrencyCode { get; init; } = "";
    }
}
