/*
 * Response sent to the editor; the instruction and group lists default to empty, and the profile
 * language defaults to en until it is set.
 */
namespace Dorvatix.CMS.AiAssistant.AiOptions;

public record GetAiOptionsResponse
{
    public IEnumerable<AiInstruction> Instructions { get; init; } = [];
    public IEnumerable<AiOptionGroup> OptionGroups { get; init; } = [];
    public string ProfileLanguage { get; set; } = "en";
}
