/*
 * Records for the AI options payload: the instructions, the grouped option lists, and
 * per-instruction flags for which extra inputs to show.
 */
namespace Dorvatix.CMS.AiAssistant.AiOptions;

public record GetAiOptionsResponse
{
    /// <summary>
    /// Both sequences default to empty rather than null, so an unset response enumerates as empty
    /// instead of throwing.
    /// </summary>
    public IEnumerable<AiInstruction> Instructions { get; init; } = Enumerable.Empty<AiInstruction>();
    public IEnumerable<AiOptionGroup> OptionGroups { get; init; } = Enumerable.Empty<AiOptionGroup>();
}

public record AiOptionGroup
{
    public string Name { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public bool HasGroupIcon { get; init; }
    public bool HasOptionIcon { get; init; }
    public IEnumerable<AiOption> Options { get; init; } = Enumerable.Empty<AiOption>();
}

public record AiOptionAvailability
{
    public bool TextArea { get; init; }
    public bool Tone { get; init; }
    public bool Format { get; init; }
    public bool Length { get; init; }
}
