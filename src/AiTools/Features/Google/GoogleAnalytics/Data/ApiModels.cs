/*
 * Defines the record shapes returned for campaign and traffic-acquisition queries. Each results
 * record derives from GoogleAnalyticsDataApiResults and carries an Items sequence of one item
 * record. The item records reuse shared metric bases and add only their grouping keys: source and
 * medium, campaign name, date range name or date range. Every Items sequence and string property
 * starts empty instead of null, so a result built with no rows can be enumerated without a null
 * check. Trend items expose DateRange and the obsolete Date as separate settable properties, and
 * nothing here keeps them in step. Currency amounts are read against the CurrencyCode of the
 * results record that holds them.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
///     Item with traffic acquisition metrics grouped by source and medium.
/// </summary>
public record TrafficAcquisitionSourceMediumPerformanceApiItem
    : TrafficAcquisitionPerformanceMetricsApiItem
{
    /// <summary>
    /// Acquisition source of the session
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Acquisition medium of the session
    /// </summary>
    public string Medium { get; set; } = string.Empty;
}

/// <summary>
/// KPIs for a campaign
/// </summary>
public record GetCampaignKpisApiResults : GoogleAnalyticsDataApiResults
{
    /// <summary>
    /// The ISO 4217 currency code for all currency amounts.
    /// </summary>
    public string CurrencyCode { get; set; } = string.Empty;

    /// <inheritdoc cref="GetCustomersApiResults.Items" />
    public IEnumerable<CampaignKpisApiItem> Items { get; set; } = [];
}

/// <summary>
/// KPIs for a campaign grouped by date
/// </summary>
public record GetCampaignKpisTrendApiResults : GoogleAnalyticsDataApiResults
{
    /// <inheritdoc cref="GetCustomersApiResults.Items" />
    public IEnumerable<CampaignKpisTrendApiItem> Items { get; set; } = [];
}
/// <summary>
/// Item with KPIs for a campaign
/// </summary>
public record CampaignKpisApiItem : TrafficOverviewMetricsApiModel
{
    /// <summary>
    /// The name of the requested date range.
    /// </summary>
    public string DateRangeName { get; set; } = string.Empty;
}

/// <summary>
/// Item with KPIs for a campaign grouped by date.
/// </summary>
public record CampaignKpisTrendApiItem : TrafficOverviewMetricsApiModel
{
    /// <summary>
    /// A group of dates. May be missing if data is not available.
    /// </summary>
    public DateRange DateRange { get; set; }


    /// <summary>
    /// The date of the session in the format YYYY-MM-DD.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

}

/// <summary>
/// Gets number of sessions for a campaign grouped by date.
/// </summary>
public record GetCampaignSessionsTrendApiResults : GoogleAnalyticsDataApiResults
{
    /// <inheritdoc cref="GetCustomersApiResults.Items" />
    public IEnumerable<CampaignSessionsTrendApiItem> Items { get; set; } = [];
}

/// <summary>
/// Number of sessions for a campaign grouped by day.
/// </summary>
public record CampaignSessionsTrendApiItem
{
    /// <inheritdoc cref="TrafficOverviewMetricsApiModel.CampaignName" />
    public string CampaignName { get; set; } = string.Empty;

    /// <summary>
    /// A group of dates. May be missing if data is not available.
    /// </summary>
    public DateRange DateRange { get; set; }

    /// <summary>
    /// The date of the session in the format YYYY-MM-DD.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    /// <summary>
    /// The total number of sessions for the specific campaign and time period.
    /// </summary>
    public int Sessions { get; set; }
}

/// <summary>
/// Campaign performance
/// </summary>
public record GetCampaignPerformanceApiResults : GoogleAnalyticsDataApiResults
{
    /// <inheritdoc cref="GetCustomersApiResults.Items" />
    public IEnumerable<CampaignPerformanceApiItem> Items { get; set; } = [];

    /// <inheritdoc cref="TrafficPerformanceApiResults.RowCount" />
    public int RowCount { get; set; }

    /// <summary>
    /// The ISO 4217 currency code for all currency amounts.
    /// </summary>
    public string CurrencyCode { get; set; } = string.Empty;
}

/// <summary>
/// Item with campaign performance
/// </summary>
public record CampaignPerformanceApiItem : TrafficPerformanceMetricsApiModel
{
    /// <summary>
    /// Campaign the row belongs to. It starts as an empty string, so a row with no campaign set
    /// still has a non-null name. AdSpend, CostPerKeyEvent and Roas below are nullable decimals, so
    /// a row can carry no value instead of zero, and a missing spend does not read like a zero
    /// spend. AdSpend and CostPerKeyEvent are amounts in the CurrencyCode of the enclosing
    /// GetCampaignPerformanceApiResults. For example, an AdSpend of 120.50 with CurrencyCode EUR
    /// means 120.50 euros.
    /// </summary>
    public string CampaignName { get; set; } = string.Empty;

    /// <summary>
    /// An estimate of how much you spent on keywords purchased within this campaign.
    /// </summary>
    public decimal? AdSpend { get; set; }

    /// <summary>
    /// Cost per key event. Cost is your estimated keyword spend.
    /// </summary>
    public decimal? CostPerKeyEvent { get; set; }

    /// <summary>
    /// Your estimated spend return for ads you've purchased.
    /// </summary>
    public decimal? Roas { get; set; }
}
