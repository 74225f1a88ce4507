/*
 * Response and data shapes the Google Ads endpoints return to the AI tools. The list responses
 * reuse a shared ListResponse base, and the keyword response wraps a single result object. All
 * responses carry the IGoogleAdsResponse marker. Money fields named "Micros" hold millionths of a
 * currency unit, which is the Google Ads convention. The other money fields are decimals in the
 * account currency.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds
{
    /// <summary>
    /// Adds no members of its own; the base class supplies the list of customers.
    /// </summary>
    public class ListGoogleAdsCustomersResponse : ListResponse<GoogleAdsCustomerModel>, IGoogleAdsResponse
    {
    }

    public class ListGoogleAdsCustomerHierarchyResponse : ListResponse<GoogleAdsCustomerHierarchyModel>, IGoogleAdsResponse
    {
    }

    public class GoogleAdsCustomerModel
    {
        /// <summary>
        /// Email and customer id default to empty strings, while the optional details stay null
        /// when they are unknown.
        /// </summary>
        public string Email { get; set; } = string.Empty;
        public string GoogleAdsCustomerId { get; set; } = string.Empty;
        public string Name { get; set; }
        public bool IsManager { get; set; }
        public string Status { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class GoogleAdsLanguageConstantModel
    {
        public string ResourceName { get; set; } = string.Empty;
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool Targetable { get; set; }
    }

    public class GoogleAdsKeywordHistoricalMetricsResponse : ResultDataResponse<GoogleAdsKeywordHistoricalMetricsResults>, IGoogleAdsResponse
    {
    }

    /// <summary>
    /// Besides the daily rows, the response carries an overall quality score. That score is null
    /// when there is nothing to average, and the count says how many criteria fed it.
    /// </summary>
    public class GoogleAdsDailyMetricsResponse : ListResponse<GoogleAdsDailyMetricModel>, IGoogleAdsResponse
    {
        public decimal? AverageQualityScore { get; set; }
        public int QualityScoreCriteriaCount { get; set; }
    }

    public class GoogleAdsDailyMetricModel
    {
        public DateTime Date { get; set; }
        public long AdClicks { get; set; }
        public decimal AdSpend { get; set; }
        /// <summary>
        /// Cost per click in the currency given by CurrencyCode on the same row.
        /// </summary>
        public decimal Cpc { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class GoogleAdsQualityScoreSummaryModel
    {
        public decimal? AverageQualityScore { get; set; }
        public int CriteriaCount { get; set; }
    }

    public class GoogleAdsCustomerHierarchyModel
    {
        public string Email { get; set; } = string.Empty;
        public string LoginCustomerId { get; set; } = string.Empty;
        public string GoogleAdsCustomerId { get; set; } = string.Empty;
        public string Name { get; set; }
        public bool IsManager { get; set; }
        public string Status { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Level and Path are set by the service that builds the hierarchy; here they only carry
        /// those values.
        /// </summary>
        public int Level { get; set; }
        public string Path { get; set; } = string.Empty;
    }

    /// <summary>
    /// Three separate lists, each starting empty, so a caller can read any of them without a null
    /// check.
    /// </summary>
    public class GoogleAdsKeywordHistoricalMetricsResults
    {
        public List<GoogleAdsKeywordHistoricalMetricsResult> Metrics { get; set; } = new();
        public List<GoogleAdsKeywordHistoricalMetricsResult> TargetKeywords { get; set; } = new();
        public List<GoogleAdsKeywordHistoricalMetricsResult> GeneratedKeywords { get; set; } = new();
    }

    public class GoogleAdsKeywordHistoricalMetricsResult
    {
        public Guid Id { get; set; }
        public string Keyword { get; set; } = string.Empty;
        public long? AvgMonthlySearches { get; set; }
        public string Competition { get; set; }
        public long? CompetitionIndex { get; set; }
        /// <summary>
        /// Micros: a value of 1,500,000 stands for 1.50 in CurrencyCode.
        /// </summary>
        public long? LowTopOfPageBidMicros { get; set; }
        public long? HighTopOfPageBidMicros { get; set; }
        public long? AverageCpcMicros { get; set; }
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Defaults to an empty array when no monthly history is returned.
        /// </summary>
        public IReadOnlyCollection<GoogleAdsMonthlySearchVolume> MonthlySearchVolumes { get; set; } = Array.Empty<GoogleAdsMonthlySearchVolume>();
        public IReadOnlyCollection<CloseVariant> CloseVariants { get; set; } = Array.Empty<CloseVariant>();

        /// <summary>
        /// IsRepresentative marks which entry of a close-variant group stands for the whole group.
        /// </summary>
        public class CloseVariant
        {
            public bool IsRepresentative { get; set; }
            public string Keyword { get; set; } = string.Empty;
        }
    }

    public class GoogleAdsMonthlySearchVolume
    {
        /// <summary>
        /// Month is kept as a string label, while Year and the search count are numbers.
        /// </summary>
        public string Month { get; set; } = string.Empty;
        public long Year { get; set; }
        public long MonthlySearches { get; set; }
    }
}
