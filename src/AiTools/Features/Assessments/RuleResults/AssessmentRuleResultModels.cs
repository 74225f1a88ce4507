/*
 * Request and response shapes for the rule result endpoints. The summary request reuses the list
 * filters unchanged. The affected-pages request adds paging through ListInput and needs a concrete
 * check type and rule id. The summary model groups its counts into issue totals, pages with
 * errors, priority buckets and responsibility buckets, with a total check count.
 */
using System.Text.Json.Serialization;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.RuleResults;

public class ListAssessmentRuleResultsRequest
{
    public Guid? SiteDefinitionId { get; set; }
    public string? Language { get; set; }
    /// <summary>
    /// Nullable here, so an omitted query value leaves the check type unset.
    /// </summary>
    public AssessmentType? AssessmentType { get; set; }
    public AssessmentRuleResultScope Scope { get; set; }
}

public class GetAssessmentRuleResultSummaryRequest : ListAssessmentRuleResultsRequest
{
}

public class ListAssessmentRuleAffectedPagesRequest : ListInput
{
    public Guid? SiteDefinitionId { get; set; }
    public string? Language { get; set; }
    /// <summary>
    /// Not nullable, unlike the list filter, so a missing query value binds to the enum's default.
    /// </summary>
    public AssessmentType AssessmentType { get; set; }
    public AssessmentRuleResultScope Scope { get; set; }

    /// <summary>
    /// Binds to Guid.Empty when absent from the query.
    /// </summary>
    public Guid AssessmentRuleId { get; set; }
}

public class AssessmentRuleResultModel
{
    public Guid? SiteDefinitionId { get; set; }
    public Guid AssessmentRuleId { get; set; }
    public string RuleId { get; set; } = string.Empty;
    public AssessmentCategory Category { get; set; }
    public AssessmentSeverity Severity { get; set; }
    public int Priority { get; set; }
    public AssessmentDifficulty? Difficulty { get; set; }
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Left out of the JSON output when null, so the field only appears when it has a value.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SiteIssueDetails { get; set; }

    public string? Standard { get; set; }
    public string? StandardLevel { get; set; }
    public AssessmentResponsibility? Responsibility { get; set; }
    public int AffectedPageCount { get; set; }
    /// <summary>
    /// Typed long here, while the per-page CheckCount below is an int.
    /// </summary>
    public long CheckCount { get; set; }
}

public class ListAssessmentRuleResultsResponse : ListResponse<AssessmentRuleResultModel>
{
}

public class AssessmentRuleAffectedPageModel
{
    public Guid IssuePageId { get; set; }
    public string? ContentReference { get; set; }
    public string Language { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string EditorialUrl { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public int CheckCount { get; set; }
}

public class ListAssessmentRuleAffectedPagesResponse : PagedListResponse<AssessmentRuleAffectedPageModel>
{
}

public class AssessmentIssueCountModel
{
    public int Total { get; set; }
    public int Errors { get; set; }
    public int Warnings { get; set; }
}

public class AssessmentPagesWithErrorsModel
{
    public int Count { get; set; }
    public int Total { get; set; }
    /// <summary>
    /// Rounds halves away from zero: Count 1 and Total 8 give 12.5, which becomes 13 rather than
    /// 12. A Total of zero or less returns 0 instead of dividing by it, and the value is not
    /// capped, so Count above Total gives more than 100.
    /// </summary>
    public int Percentage => Total <= 0 ? 0 : (int)Math.Round(Count * 100d / Total, MidpointRounding.AwayFromZero);
}

public class AssessmentPrioritySummaryModel
{
    public int Critical { get; set; }
    public int High { get; set; }
    public int Medium { get; set; }
    public int Low { get; set; }
}

public class AssessmentResponsibilitySummaryModel
{
    public int ContentEditing { get; set; }
    public int Development { get; set; }
    public int VisualDesign { get; set; }
    public int UxDesign { get; set; }
}

public class AssessmentRuleResultSummaryModel
{
    public AssessmentIssueCountModel IssueCount { get; set; } = new();
    public AssessmentPagesWithErrorsModel PagesWithErrors { get; set; } = new();
    public AssessmentPrioritySummaryModel ByPriority { get; set; } = new();
    public AssessmentResponsibilitySummaryModel ByResponsibility { get; set; } = new();
    /// <summary>
    /// Typed long, matching the per-rule CheckCount.
    /// </summary>
    public long CheckCount { get; set; }
}

public class GetAssessmentRuleResultSummaryResponse : ResultDataResponse<AssessmentRuleResultSummaryModel>
{
}
