/*
 * Defines one row of the assessment page list, holding the page's site, content identity, links
 * and one score per assessment type. Strings default to empty and the score list to an empty list,
 * so serialized rows never carry null for these.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public class AssessmentPageModel
{
    public Guid IssuePageId { get; set; }
    public Guid SiteProfileId { get; set; }
    public Guid SiteDefinitionId { get; set; }
    public string SiteName { get; set; } = string.Empty;
    public int ContentId { get; set; }
    public string? ProviderName { get; set; }
    public string Language { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string EditorialUrl { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public List<AssessmentTypeScoreModel> AssessmentScores { get; set; } = [];
    public bool IsCmsPageAvailable { get; set; }
    public DateTimeOffset? ModifiedDate { get; set; }
}

public class AssessmentTypeScoreModel
{
    public AssessmentType AssessmentType { get; set; }
    /// <summary>
    /// A null score is kept apart from a real score of zero.
    /// </summary>
    public int? Score { get; set; }
}
