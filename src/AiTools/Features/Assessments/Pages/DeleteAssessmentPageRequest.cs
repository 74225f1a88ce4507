/*
 * Carries the optional site and language values that come with a delete request, alongside the
 * page id taken from the route.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public class DeleteAssessmentPageRequest
{
    public Guid? SiteDefinitionId { get; set; }
    public string? Language { get; set; }
}
