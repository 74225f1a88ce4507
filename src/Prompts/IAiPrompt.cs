/*
 * One selectable prompt: its target service type, its instruction details, which inputs to show,
 * and how to build its text from a request.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public interface IAiPrompt
{
    AiServiceType AiServiceType { get; }
    string InstructionType { get; }
    string Instruction { get; }
    string InstructionDisplayName { get; }
    InstructionAvailability InstructionAvailability { get; }
    bool ShowTextArea { get; }
    bool ShowTone { get; }
    bool ShowFormat { get; }
    bool ShowLength { get; }

    string BuildPromptText(AiRequestModel model);
}
