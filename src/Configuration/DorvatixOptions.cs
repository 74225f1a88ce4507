/*
 * Root of the Dorvatix configuration section, grouping each area's options. Every group starts as a
 * default instance, so an absent subsection still yields defaults rather than null.
 */
namespace Dorvatix.CMS.AiAssistant.Configuration;

public class DorvatixOptions
{
    public const string SectionName = "Dorvatix";

    public AiAssistantOptions AiAssistantOptions { get; set; } = new();
    public OpenAiOptions OpenAi { get; set; } = new();
    public ChatOptions Chat { get; set; } = new();
    public AzureOpenAiOptions AzureOpenAi { get; set; } = new();
    public GoogleServicesOptions GoogleServices { get; set; } = new();
    public AssessmentScannerScheduledJobOptions AssessmentScannerScheduledJob { get; set; } = new();
}
