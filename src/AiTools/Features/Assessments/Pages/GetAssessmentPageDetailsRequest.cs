/*
 * Carries the query values for a page's details; all identifiers are optional, while the
 * assessment type always has a value and is its enum default when absent.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public class GetAssessmentPageDetailsRequest
{
    public Guid? IssuePageId { get; set; }
    public Guid? SiteDefinitionId { get; set; }
    public string? Language { get; set; }
    public string? ProviderName { get; set; }
    public AssessmentType AssessmentType { get; set; }
}
