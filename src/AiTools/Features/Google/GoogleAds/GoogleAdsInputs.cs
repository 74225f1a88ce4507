/*
 * Request inputs for the Google Ads tool endpoints, checked with data-annotation attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds
{
    /// <summary>
    /// Required on the nullable year and month fields rejects missing values, and Range then bounds
    /// the values that are present.
    /// </summary>
    public class GenerateKeywordHistoricalMetricsInput
    {
        [Required]
        public string ContentId { get; set; }
        [Required]
        public string Language { get; set; }
        public Guid? AuditPageId { get; set; }
        public string Keyword { get; set; }
        [Required]
        [Range(1, int.MaxValue)]
        public int? StartYear { get; set; }
        /// <summary>
        /// Months run from 1 to 12; the start month and end month are each checked on their own,
        /// and the two dates are not compared with each other here.
        /// </summary>
        [Required]
        [Range(1, 12)]
        public int? StartMonth { get; set; }
        [Required]
        [Range(1, int.MaxValue)]
        public int? EndYear { get; set; }
        [Required]
        [Range(1, 12)]
        public int? EndMonth { get; set; }
    }

    public class GetGoogleAdsDailyMetricsInput
    {
        [Required]
        public string ContentId { get; set; }
        /// <summary>
        /// Not nullable, so an omitted value binds to the enum default.
        /// </summary>
        public PeriodLength Period { get; set; }
        public string Keyword { get; set; }
    }

    public class ListGoogleAdsCustomerHierarchyInput
    {
        [Required]
        public string Email { get; set; }
        [Required]
        public string LoginCustomerId { get; set; }
    }
}
