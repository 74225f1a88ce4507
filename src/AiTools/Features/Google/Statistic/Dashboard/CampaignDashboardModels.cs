/*
 * Defines the query inputs and response shapes for the campaign dashboard endpoints. The overview
 * and trend inputs add a reporting period to the shared dashboard input, and the trend input also
 * caps how many campaign series are returned. The performance input adds paging with its own sort
 * defaults and a check on the sort field. Overview and trend models come back in a shared result
 * wrapper, while performance rows come in a paged list that also carries a currency code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetCampaignOverviewInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}

public class GetCampaignSessionsTrendInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Defaults to 5 series; a value outside 1 to 100, such as 0 or 101, fails validation.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxCampaignSessionsTrendLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultCampaignSessionsTrendLimit;
}

public class GetCampaignPerformanceInput : GoogleAnalyticsPagedInput, IValidatableObject
{
    /// <summary>
    /// Hides the inherited SiteMappingId with new so it can carry Required, and NotNull on the
    /// getter lets nullable analysis treat the value read after validation as non-null.
    /// </summary>
    [Required]
    public new Guid? SiteMappingId { [return: NotNull] get; set; }

    public PeriodLength Period { get; set; }

    public override string SortBy { get; set; } = "sessions";

    public override bool SortDesc { get; set; } = true;

    /// <summary>
    /// Runs alongside the attribute checks: any SortBy outside the five listed names yields one
    /// error tied to SortBy, and the match is case-sensitive, so "Sessions" is rejected while the
    /// default "sessions" passes.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (SortBy is not ("campaignName" or "keyEvents" or "totalRevenue" or "purchaseRevenue" or "sessions"))
        {
            yield return new ValidationResult("SortBy is not supported for campaign reporting.", new[] { nameof(SortBy) });
        }
    }
}

public class CampaignKpiMetricsModel : TrafficOverviewMetricsModel
{
}

public class CampaignOverviewModel
{
    public string CurrencyCode { get; set; } = string.Empty;

    public CampaignKpiMetricsModel Current { get; set; } = new();

    public CampaignKpiMetricsModel Previous { get; set; } = new();

    public IEnumerable<CampaignKpiTrendItemModel> Trend { get; set; } = Array.Empty<CampaignKpiTrendItemModel>();
}

public class GetCampaignOverviewResponse : GoogleAnalyticsResultDataResponse<CampaignOverviewModel>
{
}

public class CampaignKpiTrendItemModel : CampaignKpiMetricsModel
{
    public DateRange DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}

public class CampaignSessionsTrendModel
{
    public GscPeriodType PeriodType { get; set; }

    public IEnumerable<CampaignSessionsTrendSeriesModel> Series { get; set; } = Array.Empty<CampaignSessionsTrendSeriesModel>();
}

public class CampaignSessionsTrendSeriesModel
{
    public string CampaignName { get; set; } = string.Empty;

    public IEnumerable<CampaignSessionsTrendPointModel> Points { get; set; } = Array.Empty<CampaignSessionsTrendPointModel>();
}

public class CampaignSessionsTrendPointModel
{
    public DateRange DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public int Sessions { get; set; }
}

public class GetCampaignSessionsTrendResponse : GoogleAnalyticsResultDataResponse<CampaignSessionsTrendModel>
{
}

public class CampaignPerformanceItemModel : TrafficPerformanceMetricsModel
{
    public string CampaignName { get; set; } = string.Empty;

    public decimal? AdSpend { get; set; }

    public decimal? CostPerKeyEvent { get; set; }

    public decimal? Roas { get; set; }
}

public class GetCampaignPerformanceResponse : GoogleAnalyticsPagedListResponse<CampaignPerformanceItemModel>
{
    public string CurrencyCode { get; set; } = string.Empty;
}
