/*
 * Flags telling the editor which extra controls, such as the text area and the tone, format and
 * length pickers, an instruction shows.
 */
namespace Dorvatix.CMS.AiAssistant.AiOptions;

public record AiOptionAvailability
{
    public bool TextArea { get; init; }

    public bool Tone { get; init; }

    public bool Format { get; init; }

    public bool Length { get; init; }
}
