/*
 * Holds one finding of a check: message, extra data, a property path and an editorial URL.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public class AssessmentDetail
{
    public string? Message { get; set; }

    public Dictionary<string, object>? AdditionalData { get; set; }

    public string? PropertyPath { get; set; }
    public string? ContentEditorialUrl { get; set; }
}
