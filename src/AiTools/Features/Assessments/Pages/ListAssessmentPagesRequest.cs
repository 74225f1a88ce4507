/*
 * Adds the optional site and language filters and a required assessment type to the shared list
 * input used for paging the page list.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Requests;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public class ListAssessmentPagesRequest : ListInput
{
    public Guid? SiteDefinitionId { get; set; }
    public string? Language { get; set; }
    public AssessmentType AssessmentType { get; set; }
}
