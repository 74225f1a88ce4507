/*
 * Holds one day's ad clicks and spend in micros, and converts them into a model with spend in
 * currency units and a cost per click.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

internal class GoogleAdsDailyMetricBucket
{
    public DateTime Date { get; set; }

    public long AdClicks { get; set; }

    public long AdSpendMicros { get; set; }

    // Google Ads stores money in micros: 1 currency unit = 1,000,000 micros.
    private static decimal FromMicros(long micros) => micros / 1_000_000m;

    /// <summary>
    /// Cpc is spend divided by clicks and is 0 when there are no clicks, so division by zero can't
    /// happen; e.g. 2,500,000 micros and 5 clicks give spend 2.5 and Cpc 0.5.
    /// </summary>
    public GoogleAdsDailyMetricModel ToModel(string currencyCode)
    {
        decimal spend = FromMicros(this.AdSpendMicros);
        return new GoogleAdsDailyMetricModel
        {
            Date = this.Date,
            AdClicks = this.AdClicks,
            AdSpend = spend,
            Cpc = this.AdClicks > 0 ? spend / this.AdClicks : 0m,
            CurrencyCode = currencyCode,
        };
    }
}
