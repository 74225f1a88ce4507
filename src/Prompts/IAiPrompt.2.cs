/*
 * Contracts for AI prompts, which describe one instruction and build its text from a PromptModel,
 * and for deriving that PromptModel from a SuggestTextRequest.
 */
using Dorvatix.CMS.AiAssistant.TextSuggestions;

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
    string BuildPromptText(PromptModel model);
}

public interface IPromptModelBuilder
{
    PromptModel BuildPromptModel(SuggestTextRequest request);
}
