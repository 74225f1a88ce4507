/*
 * Record for one AI instruction: its type, names and availability, which defaults to the name of
 * the Show value as a string.
 */
namespace Dorvatix.CMS.AiAssistant.AiOptions;

public record AiInstruction
{
    public string Type { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Availability { get; init; } = InstructionAvailability.Show.ToString();
    public AiOptionAvailability? OptionAvailability { get; init; } = new();
}
