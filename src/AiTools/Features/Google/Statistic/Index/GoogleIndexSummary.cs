/*
 * Defines the shapes for the index overview: a summary holding per-reason page counts and
 * per-verdict counts, the query input naming a site mapping, and a response type that wraps the
 * summary.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Index;

public class GoogleIndexSummary
{
    /// <summary>
    /// Both nested models are created on construction, so Presence and Status are never null unless
    /// a caller assigns null.
    /// </summary>
    public PresenceModel Presence { get; set; } = new();
    public StatusModel Status { get; set; } = new();

    public class PresenceModel
    {
        public int BlockedByRobotsDotTxt { get; set; }
        public int CrawledNotIndexed { get; set; }
        public int ExcludedByNoIndexTag { get; set; }
        public int DuplicateDueToGoogleChoseDifferentCanonicalThanUser { get; set; }
        public int IndexedNotSubmittedInSitemap { get; set; }
        public int IndexedButBlockedByRobotsDotTxt { get; set; }
        public int ServerError5xx { get; set; }
        public int SubmittedAndIndexed { get; set; }
    }

    public class StatusModel
    {
        public int Fail { get; set; }
        public int Neutral { get; set; }
        public int Partial { get; set; }
        public int Pass { get; set; }
        public int VerdictUnspecified { get; set; }
    }
}

public class GoogleIndexOverviewInput
{
    public Guid SiteMappingId { get; set; }
}

/// <summary>
/// Adds no members; it only gives ResultDataResponse&lt;GoogleIndexSummary&gt; a named type for the
/// endpoint signature.
/// </summary>
public class GoogleIndexOverviewResponse : ResultDataResponse<GoogleIndexSummary>;
