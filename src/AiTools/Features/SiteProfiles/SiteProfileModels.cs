/*
 * Shapes the site profile list: each item pairs a language with issue counts and optional details,
 * and the response adds a list-wide last scan time.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Languages;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles
{
    public class SiteProfileDetails
    {
        public Guid? Id { get; set; }
        public Guid? SiteDefinitionId { get; set; }
        public bool? IsMainLanguage { get; set; }
        public DateTimeOffset? LastScanned { get; set; }
    }

    public class SiteProfileModel : IIssueStatisticModel
    {
        public LanguageModel? Language { get; set; }
        public int TotalIssues { get; set; }
        public int TotalItems { get; set; }
        public int TotalMissing { get; set; }
        public int TotalReview { get; set; }
        public int TotalGenerate { get; set; }
        public int TotalResolved { get; set; }

        public SiteProfileDetails? Details { get; set; }

        /// <summary>
        /// Derived on each read from this model's counts by StatisticHelpers, and may be null.
        /// </summary>
        public int? CompletedPercent => StatisticHelpers.CalculateCompletedPercent(this);
        /// <summary>
        /// Mirrors TotalMissing rather than holding its own count.
        /// </summary>
        public int TotalRegenerate => this.TotalMissing;
    }

    public class ListSiteProfilesInput : ListInput
    {
        public Guid? SiteDefinitionId { get; set; }
        /// <summary>
        /// Not nullable, so a request without a category binds to the enum's default value.
        /// </summary>
        public SiteProfileCategory Category { get; set; }
    }

    public class ListSiteProfileResponse : ListResponse<SiteProfileModel>
    {
        public DateTimeOffset? LastScanned { get; set; }
    }
}
