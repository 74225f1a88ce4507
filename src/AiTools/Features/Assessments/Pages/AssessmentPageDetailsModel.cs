/*
 * Defines the detail view of one assessed page, made up of its identity and links, one
 * assessment's status and checks, per-rule and per-category breakdowns, score history and a
 * suggested next check. The types are plain data holders with no logic. Collections and nested
 * objects are created up front, so an unfilled model still serializes with empty lists and default
 * child objects rather than nulls.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public class AssessmentPageDetailsModel
{
    public Guid IssuePageId { get; set; }
    public Guid SiteDefinitionId { get; set; }
    public int ContentId { get; set; }
    public string? ProviderName { get; set; }
    public string InspectorBaseUrl { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string EditorialUrl { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
    public AssessmentType AssessmentType { get; set; }
    public AssessmentPageAssessmentModel Assessment { get; set; } = new();
    public AssessmentPageSummaryModel Summary { get; set; } = new();
    public List<AssessmentPageRuleResultModel> RuleResults { get; set; } = [];
    public List<AssessmentPageCategoryModel> Categories { get; set; } = [];
    public List<AssessmentPageScoreHistoryPointModel> ScoreHistory { get; set; } = [];
    /// <summary>
    /// Both PreviousScore and ScoreDelta stay null when there is nothing to compare against, so
    /// they are not confused with a real value of zero.
    /// </summary>
    public int? PreviousScore { get; set; }
    public int? ScoreDelta { get; set; }
    public AssessmentPageNextActionModel? NextAction { get; set; }
}

public class AssessmentPageAssessmentModel
{
    public AssessmentType AssessmentType { get; set; }
    /// <summary>
    /// Status is a free-form string whose starting value is "notScanned" until the filling code
    /// sets it.
    /// </summary>
    public string Status { get; set; } = "notScanned";
    public int? Score { get; set; }
    public string? ResultId { get; set; }
    public DateTimeOffset? ScannedAt { get; set; }
    public string? ErrorMessage { get; set; }
    public bool OccurrencesAvailable { get; set; }
    public List<AssessmentPageCheckModel> Checks { get; set; } = [];
}

public class AssessmentPageRuleResultModel
{
    public Guid? AssessmentRuleId { get; set; }
    public string RuleId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public AssessmentSeverity Severity { get; set; }
    public int Priority { get; set; }
    public string? Standard { get; set; }
    public string? StandardLevel { get; set; }
    public AssessmentResponsibility? Responsibility { get; set; }
    /// <summary>
    /// CheckCount is a long here, while the category counts use int.
    /// </summary>
    public long CheckCount { get; set; }
    public List<AssessmentPageCheckModel> Checks { get; set; } = [];
}

public class AssessmentPageCheckModel
{
    public string Id { get; set; } = string.Empty;
    public string RuleId { get; set; } = string.Empty;
    public string? CheckId { get; set; }
    public AssessmentType AssessmentType { get; set; }
    public AssessmentCheckResultState State { get; set; }
    public AssessmentCategory Category { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public double Score { get; set; }
    public double MaxScore { get; set; }
    public int? Priority { get; set; }
    public AssessmentResponsibility? Responsibility { get; set; }
    public string? Standard { get; set; }
    public string? StandardLevel { get; set; }
    public AssessmentSeverity Severity { get; set; }
    public List<AssessmentExplanationModel> Explanations { get; set; } = [];
    /// <summary>
    /// AdditionalData holds untyped key/value pairs and may be null instead of empty.
    /// </summary>
    public Dictionary<string, object>? AdditionalData { get; set; }
}

public class AssessmentExplanationModel
{
    public string AssessmentCheckResultId { get; set; } = string.Empty;
    public string? Message { get; set; }
    public Dictionary<string, object>? AdditionalData { get; set; }
    public string? ContentEditorialUrl { get; set; }
    public string? PropertyPath { get; set; }
}

public class AssessmentPageCategoryModel
{
    public AssessmentCategory Category { get; set; }
    public int CheckCount { get; set; }
    public int? Score { get; set; }
    public int PassedCount { get; set; }
    public int WarningCount { get; set; }
    public int ErrorCount { get; set; }
}

public class AssessmentPageScoreHistoryPointModel
{
    /// <summary>
    /// Date is stored as text, so its format is whatever the filling code writes.
    /// </summary>
    public string Date { get; set; } = string.Empty;
    public int Score { get; set; }
}

public class AssessmentPageNextActionModel
{
    /// <summary>
    /// NextAction holds only a check id, which points at an entry in the Checks lists by that id.
    /// </summary>
    public string CheckId { get; set; } = string.Empty;
}

public class AssessmentPageSummaryModel
{
    public int TotalChecks { get; set; }
    public int PassedCount { get; set; }
    public int WarningCount { get; set; }
    public int ErrorCount { get; set; }
    public int IssueCount { get; set; }
}
