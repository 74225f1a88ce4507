/*
 * Holds the inputs of one AI service call: service type, text, content, image, instruction fields
 * and an interactive flag.
 */
namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public class AiServiceRequestModel
{
    public AiServiceType AiServiceType { get; init; }
    public string? Text { get; init; }
    public string? Content { get; init; }
    public string? Image { get; init; }
    public string? InstructionType { get; init; }
    public string? Instruction { get; init; }
    public bool IsInteractive { get; init; }
}
